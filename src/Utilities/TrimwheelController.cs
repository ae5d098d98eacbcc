/*
 * Turns discrete up and down inputs into a smoothed trim value stored in DeviceData. Start runs a
 * loop that calls UpdateMotion about every 16 ms. MoveUp and MoveDown only record the direction,
 * the time and an impulse count, which the loop reads. While inputs keep arriving within 120 ms,
 * velocity grows with the square root of the impulse, is capped and damped, and moves TrimValue
 * within -100 to 100. Once inputs stop, TrimValue snaps back to 0, and reversing direction zeroes
 * everything and holds motion for 60 ms.
 */
using RenneRia.DeviceSettings;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace RenneRia.Utilities
{
    public class TrimwheelController
    {
        private DateTime _lastInputTime = DateTime.MinValue;
        // Physics
        private int _impulse;
        private int _direction;
        private const int IdleTimeoutMs = 120;

        // Animation
        private double _velocity;

        private const double Acceleration = 0.15;
        private const double Friction = 0.9;
        private const double MaxVelocity = 5.0;

        private const int MaxValue = 100;
        private const int MinValue = -MaxValue;

        private System.Threading.CancellationTokenSource _cts;
        private Task _animationTask;

        private bool _resetting;
        private DateTime _resetStart;
        private const int ResetDelayMs = 60;

        public void Start()
        {
            // A second Start while the loop is still running does nothing.
            if (_animationTask != null && !_animationTask.IsCompleted)
                return;

            _cts = new System.Threading.CancellationTokenSource();
            _animationTask = AnimationLoop(_cts.Token);
        }

        public void Stop()
        {
            _cts?.Cancel();
        }

        public void MoveUp()
        {
            RegisterInput(1);
        }

        public void MoveDown()
        {
            RegisterInput(-1);
        }

        private void RegisterInput(int newDirection)
        {
            _lastInputTime = DateTime.UtcNow;

            // A reversal zeroes TrimValue and the motion state, so the value jumps to 0 instead of
            // slowing through it. _resetting then holds the loop still for ResetDelayMs.
            if (_direction != 0 && _direction != newDirection)
            {
                DeviceData.Instance.TrimValue = 0;
                _velocity = 0;
                _impulse = 0;
                _resetting = true;
                _resetStart = DateTime.UtcNow;
            }

            _direction = newDirection;
            _impulse++;
        }

        private async Task AnimationLoop(System.Threading.CancellationToken token)
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    UpdateMotion();
                    await Task.Delay(16, token);
                }
            }
            catch (TaskCanceledException) { }
        }

        private void UpdateMotion()
        {
            if (_resetting)
            {
                if ((DateTime.UtcNow - _resetStart).TotalMilliseconds < ResetDelayMs)
                    return;

                _resetting = false;
            }

            int current = (int)DeviceData.Instance.TrimValue;

            if ((DateTime.UtcNow - _lastInputTime).TotalMilliseconds < IdleTimeoutMs && _direction != 0)
            {
                // For example, after 4 rapid up inputs the force is 0.15 × 1 × √4 = 0.3. From rest
                // the clamp leaves 0.3, and Friction then cuts it to 0.27.
                double force = Acceleration * _direction * Math.Sqrt(_impulse);
                _velocity += force;
            }
            else
            {
                DeviceData.Instance.TrimValue = 0;
                _velocity = 0;
                _direction = 0;
                _impulse = 0;
                return;
            }

            _velocity = Math.Clamp(_velocity, -MaxVelocity, MaxVelocity);
            _velocity *= Friction;

            double newValue = current + _velocity;
            // The int cast below truncates toward zero, so e.g. 10 + 0.27 stays 10. TrimValue
            // moves only once velocity adds up to a whole unit in one frame.
            newValue = Math.Clamp(newValue, MinValue, MaxValue);

            // Dispatcher.Invoke runs the write on the UI thread and blocks the loop until it
            // finishes.
            Application.Current.Dispatcher.Invoke(() =>
            {
                DeviceData.Instance.TrimValue = (int)newValue;
            });

            // The impulse decays by one per frame, so the force shrinks unless new inputs arrive.
            if (_impulse > 0)
                _impulse--;
        }
    }
}
