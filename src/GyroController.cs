/*
 * Turns the camera to follow the device gyroscope and zooms its field of view with a two-finger
 * pinch. Start calibrates once, folding the camera's flattened heading and the device's starting
 * attitude into a reference rotation. Each Update then eases the camera 20% of the way toward that
 * reference applied to the current attitude, which smooths sensor jitter.
 */
using UnityEngine;

public class GyroController : MonoBehaviour {
    private const float lowPassFilterFactor = 0.2f;
    public float speed = 3;
    public float minPinchSpeed = 2;
    public float varianceInDistances = 3;
    /// <summary>
    /// Field-of-view bounds in degrees; the pinch result is clamped to [minScale, maxScale].
    /// </summary>
    public int minScale = 40;
    public int maxScale = 70;

    private bool gyroEnabled = true;

    private readonly Quaternion baseIdentity = Quaternion.Euler(90, 0, 0);

    private Quaternion cameraBase = Quaternion.identity;
    private Quaternion calibration = Quaternion.identity;
    private Quaternion baseOrientation = Quaternion.Euler(90, 0, 0);
    private Quaternion baseOrientationRotationFix = Quaternion.identity;

    private Quaternion referanceRotation = Quaternion.identity;

    protected void Start() {
        AttachGyro();
    }

    protected void Update() {
        if (Input.touchCount == 2) {
            if(Input.GetTouch(0).phase == TouchPhase.Moved) {
                if (Input.GetTouch(1).phase == TouchPhase.Moved) {
                    Vector3 currentVector = Input.GetTouch(0).position - Input.GetTouch(1).position;
                    // Each finger's position minus its deltaPosition is where it was last frame,
                    // so this is the finger gap one frame ago.
                    Vector3 deltaVector = (Input.GetTouch(0).position - Input.GetTouch(0).deltaPosition) - (Input.GetTouch(1).position - Input.GetTouch(1).deltaPosition);
                    float deltaMagnitude = currentVector.magnitude - deltaVector.magnitude;
                    float speed1 = Input.GetTouch(0).deltaPosition.magnitude / Input.GetTouch(0).deltaTime;
                    float speed2 = Input.GetTouch(1).deltaPosition.magnitude / Input.GetTouch(1).deltaTime;

                    // deltaMagnitude is the change in finger gap. With varianceInDistances 3, a
                    // gap shrinking by 2 pixels or more widens the view and anything else narrows
                    // it. For example, speed 3 takes a field of view of 60 to 63 or 57, clamped to
                    // the bounds. Both fingers must move faster than minPinchSpeed pixels per
                    // second.
                    if (deltaMagnitude + varianceInDistances <= 1 && speed1 > minPinchSpeed && speed2 > minPinchSpeed) {
                        camera.fieldOfView = Mathf.Clamp(camera.fieldOfView + 1 * speed, minScale, maxScale);
                    }    
                    if(deltaMagnitude + varianceInDistances > 1 && speed1 > minPinchSpeed && speed2 > minPinchSpeed) {
                        camera.fieldOfView = Mathf.Clamp(camera.fieldOfView - 1 * speed, minScale, maxScale);
                    } 
                } 
            } 
        }

        if (!gyroEnabled) {
            return;
        }
        // cameraBase restores the starting heading, and referanceRotation undoes the base
        // orientation and the calibration taken at Start.
        transform.rotation = Quaternion.Slerp(transform.rotation, cameraBase * (ConvertRotation(referanceRotation * Input.gyro.attitude) * GetRotFix()), lowPassFilterFactor);
    }

    private void AttachGyro() {
        gyroEnabled = true;
        Input.gyro.enabled = true;
        // Must run first, because UpdateCalibration and RecalculateReferenceRotation read the
        // fields it sets.
        ResetBaseOrientation();
        UpdateCalibration(true);
        UpdateCameraBaseRotation(true);
        RecalculateReferenceRotation();
    }

    private void DetachGyro() {
        gyroEnabled = false;
    }

    private void UpdateCalibration(bool onlyHorizontal) {
        if (onlyHorizontal) {
            // Device attitude applied to -forward; with z zeroed only its x/y direction is kept,
            // and if that is zero the calibration falls back to identity.
            var fromToRotation = Input.gyro.attitude * -Vector3.forward;
            fromToRotation.z = 0;
            if (fromToRotation == Vector3.zero) {
                calibration = Quaternion.identity;
            }
            else {
                calibration = Quaternion.FromToRotation(baseOrientationRotationFix * Vector3.up, fromToRotation);
            }
        }
        else {
            calibration = Input.gyro.attitude;
        }
    }

    private void UpdateCameraBaseRotation(bool onlyHorizontal) {
        if (onlyHorizontal) {
            var forward = transform.forward;
            // Dropping y keeps only the heading; a camera looking straight up or down flattens to
            // zero and gets identity.
            forward.y = 0;
            if (forward == Vector3.zero) {
                cameraBase = Quaternion.identity;
            }
            else {
                cameraBase = Quaternion.FromToRotation(Vector3.forward, forward);
            }
        }
        else {
            cameraBase = transform.rotation;
        }
    }

    private static Quaternion ConvertRotation(Quaternion q) {
        // Negates z and w, mirroring the rotation's handedness between the gyro's frame and
        // Unity's.
        return new Quaternion(q.x, q.y, -q.z, -q.w);
    }

    private Quaternion GetRotFix() {
        return Quaternion.identity;
    }

    private void ResetBaseOrientation() {
        baseOrientationRotationFix = GetRotFix();
        baseOrientation = baseOrientationRotationFix * baseIdentity;
    }

    private void RecalculateReferenceRotation() {
        referanceRotation = Quaternion.Inverse(baseOrientation) * Quaternion.Inverse(calibration);
    }
}
