/*
 * Drives a Text label toward a target integer. With effect on, the label counts from the value it
 * currently shows to the target over runSeconds. A new target during a count restarts it from
 * wherever the label stands. Disabling jumps straight to the target.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class IntegerRunner : MonoBehaviour {
    [SerializeField]
    float runSeconds = 0.5f;
    [SerializeField, ReadOnly]
    int number = 0;
    [SerializeField, ReadOnly]
    int shown = 0;

    Text label;
    Coroutine running;

    public void SetNumber(int value, bool effect) {
        // Starting from the value on screen keeps an interrupted count smooth: showing 40 mid-run,
        // SetNumber(100) counts 40 to 100.
        int from = shown;
        number = value;
        if (running != null) {
            StopCoroutine(running);
            running = null;
        }
        // A coroutine cannot start on an inactive object, so the value is shown at once instead.
        if (effect && gameObject.activeInHierarchy) {
            running = StartCoroutine(Run(from, value));
        } else {
            Show(value);
        }
    }

    /// <summary>
    /// Deactivating the object stops its coroutines, so the final number is shown directly.
    /// </summary>
    void OnDisable() {
        if (running != null) {
            running = null;
            Show(number);
        }
    }

    // Real time, so the count also runs on the pause page where timeScale is 0.
    IEnumerator Run(int from, int to) {
        float start = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup - start < runSeconds) {
            // For example, from 0 to 100 with runSeconds 0.5, at 0.25 s the label shows 50.
            Show(Mathf.RoundToInt(Mathf.Lerp(from, to, (Time.realtimeSinceStartup - start) / runSeconds)));
            yield return null;
        }
        Show(to);
        running = null;
    }

    void Show(int value) {
        if (label == null) {
            label = GetComponent<Text>();
        }
        shown = value;
        label.text = value.ToString();
    }
}
