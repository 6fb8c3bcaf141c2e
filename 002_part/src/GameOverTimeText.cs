/*
 * Writes the current or best time as minutes, seconds and hundredths, with an optional prefix. On
 * a first play the current time is also used as the best time.
 */
using UnityEngine;

public class GameOverTimeText : GameOverComponent
{
    private enum Time
    {
        CurrentTime,
        BestTime
    }

    [SerializeField]
    private Time _time;

    [SerializeField]
    private TextField _textField;

    [SerializeField]
    private string _prefix;

    public override void ShowGameOverStat(LevelController levelController)
    {
        if (_textField == null)
            return;

        float t = levelController.CurrentTime;
        if (this._time == Time.BestTime)
            t = levelController.FirstPlay ? t : levelController.BestTime;

        if (string.IsNullOrEmpty(_prefix))
        {
            _textField.text = GetFormattedTime(t);
        }
        else
        {
            _textField.text = _prefix + " " + GetFormattedTime(t);
        }
    }

    private string GetFormattedTime(float time)
    {
        // Minutes are not capped at 60, so two digits are only a minimum.
        int minutes = (int)(time / 60);
        int seconds = (int)(time % 60);
        // E.g. 75.25 s gives 1 minute, 15 seconds and 250 ms, so 7525 hundredths and the text
        // 01:15.25.
        int milliseconds = (int)(((time % 60) - seconds) * 1000);

        // A fraction that rounds up to 100 carries into the seconds: 0.9999997 s shows 00:01.00.
        int hundredths = (minutes * 60 + seconds) * 100 + Mathf.CeilToInt(milliseconds / 10f);
        return string.Format("{0:00}:{1:00}.{2:00}", hundredths / 6000, hundredths / 100 % 60, hundredths % 100);
    }
}
