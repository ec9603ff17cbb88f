/*
 * Awake activates spaceEnding and the optional ancestor, Start asks the referenced IndirectAtlas
 * to retry its index and hides both again, and the public methods later swap superWarpSun for the
 * space ending.
 */
namespace Welbelor{
public class SpaceEndingWrapper : UnityEngine.MonoBehaviour{
    public GuidReference indirectAtlasRef;
    public SpaceEnding spaceEnding;
    public UnityEngine.GameObject superWarpSun;
    public UnityEngine.GameObject ancestor;

    void Awake(){
        spaceEnding.gameObject.SetActive(true);
        if(ancestor){
            ancestor.SetActive(true);
        }
    }
    void Start(){
        UnityEngine.GameObject go = indirectAtlasRef.gameObject;
        if(go != null){
            go.GetComponent<IndirectAtlas>().RetryIndex();
        }
        
        spaceEnding.gameObject.SetActive(false);
        if(ancestor){
            ancestor.SetActive(false);
        }
    }

    public void ActivateSun() {
        superWarpSun.SetActive(true);
    }

    public void ActivateSpaceEnding() {
        superWarpSun.SetActive(false);
        spaceEnding.gameObject.SetActive(true);
    }
}

}
