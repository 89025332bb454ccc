/*
 * A single watermark label that can be moved to a random spot inside its parent.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Undying {
    public class Watermark : MonoBehaviour {
        [SerializeField] private Text text;
        private RectTransform _rectTransform;

        void Start() {
            _rectTransform = GetComponent<RectTransform>();
        }

        public void RandomPosition() {
            
            // Anchors, pivot and position share one random point in 0..1. For example, (0.25, 0.9)
            // puts the label a quarter across and near the top, and the matching pivot keeps it
            // within the edges.
            var randomPos = new Vector2(Random.value, Random.value);
            _rectTransform.anchorMin = randomPos;
            _rectTransform.anchorMax = randomPos;
            _rectTransform.pivot = randomPos;
            _rectTransform.anchoredPosition = Vector2.zero;

        }

        public void SetText(string content) {
            text.text = content;
        }
    }
}
