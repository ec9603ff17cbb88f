/*
 * Each frame this fills a progress image and reveals child "pieces" from the scene activator's
 * loading progress. It fetches the activator lazily from Globals and shows progress only while the
 * activator exists and is not running. Otherwise it zeroes the fill and hides every piece.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Welbelor.UI
{
    public class LoadingBar : MonoBehaviour
    {
        [SerializeField] private Image _loadingBar;
        [SerializeField] private GameObject _piecesBG;
        [SerializeField] private Transform _piecesRoot;

        /// <summary>
        /// Stays null until a frame where Globals exists, and until then the bar stays in its reset
        /// state.
        /// </summary>
        private SceneActivator _activator;
        private int _nextPieceIndex;

        private void Update()
        {
            if (_activator == null && Globals.instance != null)
            {
                _activator = Globals.instance.sceneActivator;
            }

            if (_activator != null && !_activator.IsRunning)
            {
                if (_loadingBar)
                {
                    _loadingBar.fillAmount = _activator.LoadingProgress;
                }

                if (_piecesRoot)
                {
                    // Reveals at most one piece per frame until the index reaches one less than
                    // LoadingProgressTotal; e.g. a total of 3 reveals pieces 0 and 1 over two
                    // frames.
                    if (_nextPieceIndex < (_activator.LoadingProgressTotal - 1))
                    {
                        _piecesRoot.GetChild(_nextPieceIndex).gameObject.SetActive(true);
                        _nextPieceIndex++;
                    }

                    // Once the total reaches SceneLoaderCount, the remaining pieces up to
                    // childCount are revealed as well, so together with the rule above up to two
                    // pieces can appear in one frame.
                    if (_activator.LoadingProgressTotal >= _activator.SceneLoaderCount && _nextPieceIndex < _piecesRoot.childCount)
                    {
                        _piecesRoot.GetChild(_nextPieceIndex).gameObject.SetActive(true);
                        _nextPieceIndex++;
                    }
                }

            }
            else
            {
                if (_loadingBar)
                {
                    _loadingBar.fillAmount = 0f;
                }

                if (_piecesRoot)
                {
                    // The piece index is reset here, so pieces hidden by this branch are
                    // revealed again on a later load.
                    for (int i = 0; i < _piecesRoot.childCount; i++)
                    {
                        _piecesRoot.GetChild(i).gameObject.SetActive(false);
                    }
                    _nextPieceIndex = 0;
                }
            }
        }

        /// <summary>
        /// Only turns off the pieces background object; the fill and the individual pieces are
        /// still driven by Update.
        /// </summary>
        public void Hide()
        {
            if (_piecesBG)
            {
                _piecesBG.SetActive(false);
            }
        }
    }
}
