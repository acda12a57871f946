/*
 * Clock-face button whose hands follow the game clock every frame. Update reads Clock.instance,
 * cached in Awake, and turns the minutes and hours into z rotations offset by zeroAngle. The
 * hands' x and y angles stay as they are.
 */
using Game;
using MathBase;
using UnityEngine;

public class WatchScript : UI_ButtonAnimated {
    public Transform minutesHand;
    public Transform hourHand;

    public float zeroAngle;

    private Clock _clock;
    

    private void SetMinutes(float minutes) {
        // Six degrees per minute: 30 minutes gives zeroAngle + 180.
        float targetAngle =  zeroAngle + minutes * 6F;
        Quaternion q = minutesHand.localRotation;
        q.eulerAngles = new Vector3(q.eulerAngles.x, q.eulerAngles.y, Misc.ClampAngle360(targetAngle));
        minutesHand.localRotation = q;
    }

    private void SetHours(float hours) {
        // Thirty degrees per hour. Update passes fractional hours, so 3:30 gives 3.5 * 30 = 105
        // plus zeroAngle.
        float targetAngle = zeroAngle + hours * 30F;
        Quaternion q = hourHand.localRotation;
        q.eulerAngles = new Vector3(q.eulerAngles.x, q.eulerAngles.y, Misc.ClampAngle360(targetAngle));
        hourHand.localRotation = q;
    }


    private void Awake() {
        _clock = Clock.instance;   
    }

    private void Update() {
        Clock.TimeData clockData = _clock.GetCurrentTime();

        SetMinutes(clockData.minutes);
        SetHours(clockData.hours + clockData.minutes / 60F);
    }

    protected override void OnClickEnd() {
        base.OnClickEnd();
    }

    protected override void OnHoverEnd() {
        base.OnHoverEnd();
    }

    protected override void InitHandler() {
        base.InitHandler();
    }

    protected override void OpenHandler() {
        base.OpenHandler();
    }

    protected override void CloseHandler() {
        base.CloseHandler();
    }

    protected override void SetActiveHandler(bool active) {
        base.SetActiveHandler(active);
    }

    protected override void OnClickHandler() {
        base.OnClickHandler();
    }

    protected override void OnHoverHandler(bool isOver) {
        base.OnHoverHandler(isOver);
    }
}
