/*
 * Pages a horizontal set of item pages by mouse swipes. A press records the pointer, and a release
 * farther than slideError from it moves one page. slideEnable gates swipes and is turned off by
 * TrunOff and by the item detail panel. UniRx watches nowPage, and one frame after each change the
 * selected marker jumps to the matching index child.
 */
using UnityEngine;
using DG.Tweening;
using UniRx;

public class PanelController : MonoBehaviour
{
    public float slideError = 125f;
    public int nowPage;
    public static PanelController instance;
    public bool slideEnable;
    public Transform items;
    public Transform indexPage;
    public Transform selected;

    private Vector2 pos1;

    void Awake()
    {
        nowPage = 0;
        // The value is checked every frame, so changes to nowPage made from other classes also
        // move the marker.
        this.ObserveEveryValueChanged(_ => this.nowPage)
        .DelayFrame(1)
        .Subscribe(_ =>
        {
        this.selected.position = this.indexPage.GetChild(this.nowPage).position;
        }).AddTo(this);
    }

    void OnEnable(){
        this.selected.position = this.indexPage.GetChild(this.nowPage).position;
        this.slideEnable = true;
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            this.pos1 = Input.mousePosition;
            return;
        }
        if (Input.GetMouseButtonUp(0))
        {
            // Presses are recorded even while sliding is off; only the release is ignored.
            if(!this.slideEnable) return ;
            // A release to the right of the press goes back a page; a release to the left goes
            // forward.
            if (Vector2.Distance(pos1, Input.mousePosition)>this.slideError)
            {
                //右
                if (Input.mousePosition.x > pos1.x)
                {
                    this.Right();
                }
                //左
                if (pos1.x > Input.mousePosition.x)
                {
                    this.Left();
                }
            }
        }
    }

    public void TrunOff(){
        this.slideEnable = false;
    }


    /// <summary>
    /// 左滑动
    /// </summary>
    private void Left()
    {
        // The next page is placed at x 640, and both pages tween 640 units left in 0.3 s. At the
        // last page, the index child and the marker shake instead.
        if (this.nowPage < indexPage.childCount - 1)
        {
            items.GetChild(nowPage + 1).gameObject.SetActive(true);
            items.GetChild(nowPage + 1).transform.localPosition = new Vector3(640, 0, 0);
            items.GetChild(nowPage).DOLocalMoveX(-640, 0.3f);
            items.GetChild(nowPage + 1).DOLocalMoveX(0, 0.3f);
            selected.DOMove(indexPage.GetChild(nowPage + 1).position, 0.3f);
            nowPage++;
        }
        else
        {
            this.indexPage.GetChild(nowPage).DOShakePosition(0.3f, 2.0f, 20, 90, false, true);
            this.selected.DOShakePosition(0.3f, 2.0f, 20, 90, false, true);
        }
    }
    /// <summary>
    /// 右滑动
    /// </summary>
    private void Right()
    {
        if (this.nowPage > 0)
        {
            items.GetChild(nowPage - 1).gameObject.SetActive(true);
            items.GetChild(nowPage - 1).transform.localPosition = new Vector3(-640, 0, 0);
            items.GetChild(nowPage).DOLocalMoveX(640, 0.3f);
            items.GetChild(nowPage - 1).DOLocalMoveX(0, 0.3f);
            selected.DOMove(indexPage.GetChild(nowPage - 1).position, 0.3f);
            nowPage--;
        }
        else
        {
            this.indexPage.GetChild(nowPage).DOShakePosition(0.3f, 2.0f, 20, 90, false, true);
            this.selected.DOShakePosition(0.3f, 2.0f, 20, 90, false, true);
        }
    }
}
