/*
 * Pages a five-page strip by dragging or by buttons. While dragging, the strip follows the pointer
 * from the current page's rest position. On release, a drag longer than 160 pixels moves one page
 * in the drag direction; a shorter one snaps back. MoveToPage clamps the page and plays a sound.
 * It then either triggers the switch animation on the old and new indicators or shakes the current
 * one. Finally it tweens the strip and updates the arrow buttons.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

public class PageDrag : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    public Transform xddRoot;
    public Transform beforeBtn;
    public Transform nextBtn;
    public Transform root;
    public AudioClip ac;
    /// <summary>
    /// Rest x of each page, filled in Start as 0, -600, -1200, -1800, -2400.
    /// </summary>
    private float[] rootPos = new float[5];

    private float x;
    /// <summary>
    /// One-based page number; oldPage holds the page before the latest move.
    /// </summary>
    private int page = 1;

    private int oldPage = 1;

    private void OnEnable()
    {
        this.xddRoot.GetChild(page - 1).GetComponent<Animator>().SetTrigger("switch");
        if (page == 1)
        {
            this.beforeBtn.gameObject.SetActive(false);
            this.nextBtn.gameObject.SetActive(true);
        }
        if (page == 5)
        {
            this.nextBtn.gameObject.SetActive(false);
            this.beforeBtn.gameObject.SetActive(true);
        }
    }

    void Start()
    {
        for (int i = 0; i < 5; i++)
        {
            rootPos[i] = (-600 * i);
        }
        page = 1;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        x = eventData.position.x;
    }

    public void OnDrag(PointerEventData eventData)
    {
        page = page < 1 ? 1 : page;
        page = page > 5 ? 5 : page;
        root.localPosition = new Vector3(eventData.position.x - x + rootPos[page - 1], 0, 0);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        //开始做位移动画
        oldPage = page;
        // A drag to the right moves back one page; a drag to the left moves forward one.
        if (Mathf.Abs(eventData.position.x - x) > 160)
        {
            if (eventData.position.x > x)
            {
                page -= 1;
                MoveToPage();
            }
            else
            {
                page += 1;
                MoveToPage();
            }
        }
        else
        {
            MoveToPage();
        }
    }

    private void MoveToPage()
    {
        // Out-of-range pages are clamped and oldPage is set to match, so the recursive call takes
        // the shake branch.
        if (page < 1 || page > 5)
        {
            page = page < 1 ? 1 : 5;
            oldPage = page;
            MoveToPage();
            return;
        }
        else
        {
            SoundController.instance.PlaySoundEffect(ac, false, 1f);
            //修改归位动画和动画速度
            if (oldPage == page)
            {
                xddRoot.GetChild(page - 1).DOShakePosition(0.3f, 2.0f, 20, 90, false, true);
            }
            else
            {
                print(oldPage);
                xddRoot.GetChild(oldPage - 1).GetComponent<Animator>().SetTrigger("switch");
                xddRoot.GetChild(page - 1).GetComponent<Animator>().SetTrigger("switch");
            }
            // Duration scales with distance at 0.5 s per 600 units; moving from -300 to -600 takes
            // 0.25 s.
            root.DOLocalMoveX(rootPos[page - 1], 0.5f * (Mathf.Abs(root.localPosition.x - rootPos[page - 1]) / (600)));
        }

        if (page == 5)
        {
            this.nextBtn.gameObject.SetActive(false);
        }
        else
        {
            this.nextBtn.gameObject.SetActive(true);
        }
        if (page == 1)
        {
            this.beforeBtn.gameObject.SetActive(false);
        }
        else
        {
            this.beforeBtn.gameObject.SetActive(true);
        }
    }

    public void PrevPage()
    {
        oldPage = page;
        page -= 1;
        MoveToPage();
    }

    public void NextPage()
    {
        oldPage = page;
        page += 1;
        MoveToPage();
    }

}
