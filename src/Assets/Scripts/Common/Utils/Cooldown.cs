/*
 * Adds frame time toward a fixed threshold; OverTime stays true once it is reached, since only
 * EnterCooldown sets the running total back to zero.
 */
namespace Utils {
    public class Cooldown {
        private readonly float _seconds;
        private float _elapsed;

        public Cooldown(float seconds) {
            _seconds = seconds;
        }

        public bool OverTime(float deltaTime) {
            _elapsed += deltaTime;
            return _elapsed >= _seconds;
        }

        public void EnterCooldown() {
            _elapsed = 0;
        }
    }
}
