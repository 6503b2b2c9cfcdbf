/*
 * Once a second, writes GameController's CountDownTime into this object's Text as m:ss, or as
 * h:mm:ss when an hour or more is left, and clears the text at zero or below.
 */
using UnityEngine;
using UnityEngine.UI;

public class CountDownTimer : MonoBehaviour
{
    GameController game;
    private float nextTime = 0;

    // Use this for initialization
    void Start()
    {
        game = GameController.Instance;
    }

    /// <summary>
    /// OnEnable runs before Start, so game is already set when the first Update reads it.
    /// </summary>
    void OnEnable()
    {
        game = GameController.Instance;
    }

    // Update is called once per frame
    void Update()
    {
        if (Time.time >= this.nextTime)
        {
            {
                float timeLeft = game.CountDownTime;

                if (timeLeft > 0)
                {
                    // The cast drops the fraction, so 59.9 seconds shows as 0:59.
                    int totalSeconds = (int)timeLeft;

                    // Example: 3725 s gives minutes 62, hours 1, then minutes 2 and seconds 5,
                    // which display as 1:02:05.
                    int minutes = totalSeconds / 60;
                    int hours = minutes / 60;
                    minutes = minutes % 60;
                    int seconds = totalSeconds % 60;

                    string h = string.Empty;

                    if (hours > 0)
                    {
                        h = hours + ":";

                        // Minutes are padded to two digits only after an hour field; without
                        // hours, 5 minutes shows as 5:07.
                        if (minutes < 10)
                        {
                            h = h + "0";
                        }
                    }

                    string s;

                    if (seconds < 10)
                    {
                        s = ":0" + seconds;
                    }
                    else
                    {
                        s = ":" + seconds;
                    }

                    this.GetComponent<Text>().text = h + minutes + s;
                }
                else
                {
                    this.GetComponent<Text>().text = string.Empty;
                }
            }

            // The display refreshes once a second, so it can lag the real time by up to a second.
            this.nextTime = Time.time + 1;
        }
    }
}
