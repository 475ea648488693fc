/*
 * Turns raw mouse deltas into look angles through a per-axis deadzone and optional frame-rate
 * independent smoothing, and stores them as yaw and pitch on the shared CameraData. Yaw rotates
 * the player transform and clamped pitch rotates only the camera, so movement follows yaw alone.
 */
using Core.FPC.Data;
using UnityEngine;

namespace Core.FPC.Commands
{
    public sealed class MoveCameraCommand : IFpcCommand
    {
        private readonly FpcDataHelper _dataHelper;

        public MoveCameraCommand(FpcDataHelper dataHelper)
        {
            _dataHelper = dataHelper;
        }
        
        public void Execute()
        {
            float sensitivity = _dataHelper.CameraData.mouseSensitivity;
            float maxLookAngle = _dataHelper.CameraData.maxLookAngle;

            // A negative deadzone or smoothing value counts as zero, which turns that stage off.
            float deadzone = Mathf.Max(0f, _dataHelper.CameraData.mouseDeadzone);
            float smoothing = Mathf.Max(0f, _dataHelper.CameraData.mouseSmoothing);

            float mouseX = Input.GetAxisRaw("Mouse X");
            float mouseY = Input.GetAxisRaw("Mouse Y");
            
            // Build raw mouse delta and apply deadzone per axis
            Vector2 rawMouse = new Vector2(mouseX, mouseY);
            if (deadzone > 0f)
            {
                if (Mathf.Abs(rawMouse.x) < deadzone)
                    rawMouse.x = 0f;
                if (Mathf.Abs(rawMouse.y) < deadzone)
                    rawMouse.y = 0f;
            }

            // Smooth the mouse input using an exponential smoothing factor that does not depend on fixed timestep
            float dt = Time.deltaTime;
            float smoothedX;
            float smoothedY;

            if (smoothing > 0f && dt > 0f)
            {
                // With smoothing 10 and dt 0.016, alpha = 1 - e^-0.16, about 0.15, so the kept
                // delta moves 15% toward the raw value this frame, and the response over time is
                // the same at any frame rate.
                float alpha = 1f - Mathf.Exp(-smoothing * dt);
                _dataHelper.SmoothedMouseDelta = Vector2.Lerp(_dataHelper.SmoothedMouseDelta, rawMouse, alpha);
                smoothedX = _dataHelper.SmoothedMouseDelta.x;
                smoothedY = _dataHelper.SmoothedMouseDelta.y;
            }
            else
            {
                // No smoothing
                _dataHelper.SmoothedMouseDelta = rawMouse;
                smoothedX = rawMouse.x;
                smoothedY = rawMouse.y;
            }

            // Угол (целевой угол текущего положения камеры).
            _dataHelper.CameraData.yaw += smoothedX * sensitivity;
            // By default mouse-up lowers pitch, and in Unity a lower X rotation tilts the camera
            // up; invertCamera flips the sign.
            if (!_dataHelper.CameraData.invertCamera)
                _dataHelper.CameraData.pitch -= sensitivity * smoothedY;
            else
                _dataHelper.CameraData.pitch += sensitivity * smoothedY;

            // The stored value itself is clamped, so pitch never winds past the limit and never
            // has to be unwound.
            _dataHelper.CameraData.pitch = Mathf.Clamp(_dataHelper.CameraData.pitch, -maxLookAngle, maxLookAngle);

            // Player
            _dataHelper.Transform.localRotation = Quaternion.Euler(0f, _dataHelper.CameraData.yaw, 0f);

            // Camera
            _dataHelper.PlayerCamera.transform.localRotation = Quaternion.Euler(_dataHelper.CameraData.pitch, 0f, 0f);
        }
    }
}
