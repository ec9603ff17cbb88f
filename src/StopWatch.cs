using UnityEngine;
using UnityEngine.UI;

public class StopWatch : MonoBehaviour
{
    public float timeStart;
    public Text textBox;
    public Text startBtnText;

    bool timerActive = false;

    // Start is called before the first frame update
    void Start()
    {
        // F2 shows two decimals, so 3.14159 displays as "3.14".
        textBox.text = timeStart.ToString("F2");
    }

    // Update is called once per frame
    void Update()
    {
        if (timerActive == true)
        {
            // Pausing keeps the accumulated seconds. Nothing here resets them.
            timeStart += Time.deltaTime;
            textBox.text = timeStart.ToString("F2");
        }
    }

    public void timerButton()
    {
        timerActive = !timerActive;
        // The label names the action the next press will take.
        startBtnText.text = timerActive ? "Pause" : "Start";
    }
}
