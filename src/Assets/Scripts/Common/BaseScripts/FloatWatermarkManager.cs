/*
 * Shows the current Steam user ID as floating watermarks that jump to random screen positions.
 * Start waits until SteamManager is initialized, then one more frame. The first manager to get
 * there keeps itself across scenes and spawns watermarkCount copies of the prefab; any later
 * manager deactivates itself. Update moves every watermark to a new random spot each time the
 * cooldown built from changePositionTime reports it is over.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Undying {
    public class FloatWatermarkManager : MonoBehaviour {
        private static FloatWatermarkManager Instance;
        [SerializeField] private Watermark prefab;
        [SerializeField] private int watermarkCount = 1;
        [SerializeField] private float changePositionTime = 10f;
        private Cooldown _cooldown;

        private List<Watermark> _watermarks = new List<Watermark>();

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void Reset() {
            Instance = null;
        }
        private IEnumerator Start() {
            yield return new WaitUntil(() => SteamManager.Initialized);
            yield return null;
            
            // A duplicate still creates its cooldown, but its list stays empty, so its Update
            // returns early.
            if (Instance != null) {
                gameObject.SetActive(false);
            } else {
                Instance = this;
                DontDestroyOnLoad(gameObject);
                for (var i = 0; i < watermarkCount; i++) {
                    var watermark = Instantiate(prefab, transform);
                    watermark.SetText(PlatformInstance.Instance.UserService.GetUserInfo().GetUserId());
                    _watermarks.Add(watermark);
                }
            }

            _cooldown = new Cooldown(changePositionTime);
        }

        private void Update() {
            // This also covers frames before Start finishes, while _cooldown is still null.
            if (_watermarks.Count == 0)
                return;
            
            if (_cooldown.OverTime(Time.deltaTime)) {
                // The cooldown is restarted before moving, so the next jump waits a full period
                // again.
                _cooldown.EnterCooldown();
                foreach (var watermark in _watermarks) {
                    watermark.RandomPosition();
                }
            }
        }
    }
}
