/*
 * Click-to-fill minigame: jdv is a 0..1 progress shown on sl. Each accepted click adds 0.2, and
 * Update drains it while not over. iscan blocks clicks during g2 animations and the reset tween.
 * Reaching 1 with target active ends the game and shows nextgo; reaching 1 with target inactive
 * shows g3 and tweens progress back to 0.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class YwqzGame : MonoBehaviour {
    public float jdv;
    public Slider sl;
    public GameObject target;
    public GameObject g1;
    public GameObject g2;
    public GameObject g3;
    public GameObject g4;
    public GameObject g5;
    public bool isOver = false;
    public bool iscan = true;

    private GameObject timer;

    public GameObject nextgo;

    private void Start()
    {
        UpdateSliderShow();
        // Empty object that only carries the delay tweens of Ani1 and Ani2; it is destroyed along
        // with this component.
        timer = new GameObject("t");
    }

    private void OnDestroy()
    {
        Destroy(timer);
    }

    /// <summary>
    /// Each click blocks input for 0.5 s while progress drains 0.1 per second, so at least 0.05 is
    /// lost between clicks and more than five clicks are needed.
    /// </summary>
    public void ClickBtn() {

        if (isOver)
        {
            return;
        }

        if (!iscan) {
            return;
        }

        if (target.activeSelf)
        {
            g1.SetActive(false);
            iscan = false;

            jdv += 0.2f;

            if (jdv >= 1)
            {
                isOver = true;
                jdv = 1;
                g1.SetActive(false);
                g2.SetActive(false);
                g3.SetActive(false);
                g4.SetActive(false);
                g5.SetActive(true);

                nextgo.SetActive(true);
            }
            else
            {
                Ani2();
            }
        }
        else {
            iscan = false;

            jdv += 0.2f;

            if (jdv >= 1)
            {
                jdv = 1;
                g1.SetActive(false);
                g3.SetActive(true);

                // Tweens jdv down to 0 over 5 seconds; iscan stays false until it completes.
                DOTween.To(() => { return jdv; }, x => jdv = x, 0, 5).OnComplete(() => {
                    iscan = true;
                    g3.SetActive(false);
                    g1.SetActive(true);
                });
            }
            else {
                Ani1();
            }
        }

        UpdateSliderShow();
    }

    /// <summary>
    /// 更新显示
    /// </summary>
    private void UpdateSliderShow() {
        sl.value = jdv;
    }

    /// <summary>
    /// 文字复原动画
    /// </summary>
    private void Ani1() {
        
        g1.SetActive(false);
        g2.SetActive(true);

        // The tween on the empty timer object only serves as a 0.5 second delay for the
        // OnComplete callback.
        timer.transform.DOLocalMoveX(1,0.5f).OnComplete(() => {
            g2.SetActive(false);
            g1.SetActive(true);
            iscan = true;
        });
    }

    /// <summary>
    /// 文字复原动画
    /// </summary>
    private void Ani2()
    {

        g1.SetActive(false);
        g4.SetActive(false);
        g2.SetActive(true);

        timer.transform.DOLocalMoveX(1, 0.5f).OnComplete(() => {
            g2.SetActive(false);
            g4.SetActive(true);
            iscan = true;
        });
    }

    private bool isTargetReset = false;

    private void Update()
    {
        UpdateSliderShow();

        if (!isOver && jdv > 0) {
            // Dividing by 10 drains 0.1 per second, so a full bar empties in 10 seconds.
            jdv -= Time.deltaTime / 10;

            // Runs once (isTargetReset) when target first becomes active with progress above
            // zero: kills every DOTween tween, resets progress and restores input.
            if (target.activeSelf && !isTargetReset) {
                isTargetReset = true;
                iscan = true;
                // Killed Ani tweens never fire OnComplete, so iscan is set true above.
                DOTween.Clear(false);
                jdv = 0;
                g1.SetActive(false);
                g2.SetActive(false);
                g3.SetActive(false);
                g4.SetActive(true);
            }
        }
    }
}
