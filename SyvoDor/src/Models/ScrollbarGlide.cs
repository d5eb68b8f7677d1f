/*
 * Animates a scroll position toward a target over a duration set by Retarget, moving forward one
 * frame per Advance call. Retarget starts a new glide, or redirects a glide that is already
 * running from its current animated position. Advance moves the position along a spring, clamped
 * so it never passes the target. Both methods clamp to the scroll maximum they are given.
 */
namespace SyvoDor.Models;

public sealed class ScrollbarGlide
{
    double _velocity, _elapsed, _duration;

    public double Position { get; private set; }
    public double Target { get; private set; }
    public bool IsActive { get; private set; }

    public void Stop()
    {
        IsActive = false;
        _velocity = 0;
    }

    public void Retarget(double actual, double target, double maximum, double milliseconds)
    {
        if (!double.IsFinite(actual) || !double.IsFinite(target) || !double.IsFinite(maximum) || !double.IsFinite(milliseconds)) return;

        maximum = Math.Max(0, maximum);
        target = Math.Clamp(target, 0, maximum);
        // The duration is limited to 1–250 ms and stored in seconds. Zero or a negative value
        // means jump straight to the target.
        var duration = milliseconds <= 0 ? 0 : Math.Clamp(milliseconds, 1, 250) / 1000;
        // A repeated request for the same target and duration leaves a running glide untouched, so
        // it does not restart.
        if (IsActive && Math.Abs(target - Target) < 0.01 && _duration == duration && Position <= maximum) return;

        if (!IsActive)
        {
            Position = Math.Clamp(actual, 0, maximum);
            _velocity = 0;
        }
        else
        {
            // A running glide continues from its animated position rather than the control's
            // actual offset, so retargeting causes no jump.
            Position = Math.Clamp(Position, 0, maximum);
        }

        Target = target;
        // Momentum in the opposite direction is dropped when the target switches sides.
        if (Math.Sign(_velocity) != Math.Sign(Target - Position)) _velocity = 0;
        _elapsed = 0;
        _duration = duration;
        IsActive = Math.Abs(Target - Position) > 0.01;
        if (_duration == 0 || !IsActive)
        {
            Position = Target;
            Stop();
        }
    }

    public double Advance(double seconds, double maximum)
    {
        if (!IsActive || !double.IsFinite(seconds) || !double.IsFinite(maximum) || seconds <= 0) return Position;

        maximum = Math.Max(0, maximum);
        Position = Math.Clamp(Position, 0, maximum);
        Target = Math.Clamp(Target, 0, maximum);
        // Each step is capped at 50 ms, so a stalled frame cannot fling the spring.
        var delta = Math.Min(seconds, 0.05);
        _elapsed += delta;
        // One traversal takes the same nominal time for every scroll distance.
        // This deliberately critically-damped spring has no overshoot and
        // settles smoothly as the distance to the target approaches zero.
        var stiffness = 10 / _duration;
        var distance = Position - Target;
        var accelerationPerDuration = _velocity + stiffness * distance;
        var decay = Math.Exp(-stiffness * delta);
        var next = Target + (distance + accelerationPerDuration * delta) * decay;
        _velocity = (_velocity - stiffness * accelerationPerDuration * delta) * decay;
        Position = Math.Clamp(next, Math.Min(Position, Target), Math.Max(Position, Target));
        // The glide also ends when it is nearly settled, or after twice the nominal duration as a
        // safety limit.
        if (Position == Target || (Math.Abs(Target - Position) < 0.1 && Math.Abs(_velocity) < 2) || _elapsed >= _duration * 2)
        {
            Position = Target;
            Stop();
        }
        return Position;
    }
}
