/*
 * Builds a paged grid of collectible slots from a text asset, one slot per line, and shows each
 * slot's unlock state from ES3 save keys. Awake creates all pages and slots. OnEnable picks the
 * item or ending key prefixes from isItem and runs CheckUpdate, which reveals unlocked thumbnails
 * and the new label. Clicking a slot opens the detail panel through ShowItemDetail, which records
 * the id that the previous, next and ad buttons then use. Slot ids are page * perPage + index,
 * while save key suffixes come from the index CQ returns for that id.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using UnityEngine.Events;
using UniRx;

public class ItemList : MonoBehaviour
{
    /// <summary>
    /// Chooses between the item and ending variants: the save key prefixes, the CQ sprite table,
    /// and how thumbnails and the detail image are sized.
    /// </summary>
    public bool isItem;

    public Transform panel;

    /// <summary>
    /// Each line is one entry of tab-separated fields read by ShowItemDetail: field 0 is the
    /// description, field 1 the unlocked text, and field 2 the ad-unlocked text, where '#' becomes
    /// a line break.
    /// </summary>
    public TextAsset itemsListTxt;  //物品列表文本文件

    public Transform itemsRoot; //主物品根节点

    public Sprite itemBgSp; //物品背景图片

    public Sprite lockedItemSp; //物品未解锁图片

    public Sprite newLabelSp;

    public Sprite sideSp;//关卡图片四周的边框

    /// <summary>
    /// Page and slot lookups across the class divide and take remainders by this value; with 20, id
    /// 45 is page 2, slot 5.
    /// </summary>
    public int perPage = 20; //每页最大物品数

    public GameObject defPage; //页面索引

    public Transform indexRoot; //页面索引根节点

    public Transform itemDetail;    //物品详细信息面板

    public Vector2 cellSize = new Vector2(130, 130); //cell大小

    public Vector2 spacing = new Vector2(20, 20);   //cell间距

    public Vector3 itemScale;   //缩放后的物品大小，宽度不变

    public Vector2 maskSize;   //遮罩大小

    public Vector2 itemSize;   //物品大小

    public Vector2 labelPos;    //new标签位置

    /// <summary>
    /// Prefix of the unlock key. A loaded 1 means unlocked, 2 means unlocked through an ad, and
    /// anything else, including the default 0 for a missing key, means locked. OnEnable resets it
    /// for each mode.
    /// </summary>
    private string itemSource = "itemislock";

    /// <summary>
    /// Prefix of the seen flag; a saved 1 means the entry has been opened, so its new label stays
    /// hidden.
    /// </summary>
    private string newItemData = "newItemislock";

    /// <summary>
    /// Id last shown in the detail panel; PreItemClick, NextItemClick and PlayAD all act on it.
    /// </summary>
    private int nowItemId;

    [Inject] private ADManager adm;

    [Inject] private TalkingDataController tdc;

    /// <summary>
    /// Pages are built once here; OnEnable, which runs right after, picks the save keys and
    /// refreshes them.
    /// </summary>
    void Awake(){
        // Each element of the split becomes one slot, in file order.
        string[] itemList = this.itemsListTxt.text.Split('\n');
        this.Init(itemList);
    }

    void OnEnable(){
        if(this.isItem){
            this.itemSource = "itemislock";
            this.newItemData = "newItemislock";
        }else{
            this.itemSource = "endislock";
            this.newItemData = "newendislock";
        }
        this.CheckUpdate();
    }


    /// <summary>
    /// 根据txt文件初始化页面物品
    /// </summary>
    private void Init(string[] itemList){
        // Only page 0 is activated here; pages made later keep the inactive state CreatePage gives
        // them.
        int page = 0;   //当前生成的页面
        int count = 0;  //当前页面已有物品数
        GameObject nowPage = this.CreatePage(this.itemsRoot,page);
        nowPage.SetActive(true);
        foreach (var item in itemList)
        {
            // A new page starts once the current one holds perPage slots. With 20, entry 20 opens
            // page 1 as slot 0. An index marker is instantiated only for pages after the first.
            if(count == this.perPage){
                //创建页面
                count = 0;
                nowPage = this.CreatePage(this.itemsRoot,++page); 
                 //初始化页面索引位置
                 Instantiate(this.defPage,this.indexRoot,false);
            }
            //初始化item
            this.CreateItem(nowPage.transform,count++,page);
        }
    }

    /// <summary>
    /// 创建物品节点
    /// </summary>
    /// <param name="root">物品节点的父节点</param>
    /// <param name="id">物品Index</param>
    /// <returns>物品节点(GameObject)</returns>
    private GameObject CreateItem(Transform root,int id,int pageId){
        //物品节点
        GameObject item = new GameObject("item"+id);
        // Builds one slot: a background, a mask holding a hidden thumbnail, a clickable lock
        // cover, a frame and a hidden new label. CheckUpdate and ShowItemDetail later find these
        // children by the names mask/item, locked and label.
        item.transform.SetParent(root);
        item.transform.localScale = Vector3.one;
        item.AddComponent<Image>().sprite = this.itemBgSp;
        item.GetComponent<Image>().SetNativeSize();
        item.GetComponent<Image>().raycastTarget = false;
        //物品遮罩
        GameObject mask = new GameObject("mask");
        mask.transform.SetParent(item.transform);
        mask.transform.localScale = Vector3.one;
        mask.SetActive(true);
        mask.AddComponent<Image>().sprite = this.itemBgSp;
        mask.AddComponent<Mask>();
        mask.GetComponent<RectTransform>().sizeDelta = this.maskSize;
        mask.GetComponent<Image>().raycastTarget = false;
        //未解锁图片
        GameObject locked = new GameObject("locked");
        locked.transform.SetParent(item.transform);
        locked.transform.localScale = Vector3.one;
        locked.AddComponent<Image>().sprite = this.lockedItemSp;
        locked.GetComponent<Image>().SetNativeSize();
        // The lock cover opens the detail panel for the global id id + perPage * pageId. It also
        // saves that entry's seen flag, even while the entry is still locked.
        locked.AddComponent<Button>().onClick.AddListener(()=>{
            this.itemDetail.gameObject.SetActive(true);
            this.ShowItemDetail(id + this.perPage * pageId);
            ES3.Save<int>(this.newItemData+this.GetItemIndex(id + this.perPage * pageId),1);
        });
        locked.SetActive(true);
        //物品缩略图
        GameObject itemIcon = new GameObject("item");
        itemIcon.transform.SetParent(mask.transform);
        // Left inactive and without an Image; CheckUpdate adds the Image and Button once the entry
        // is unlocked.
        itemIcon.SetActive(false);
        //物品边框
        GameObject side = new GameObject("side");
        side.transform.SetParent(item.transform);
        side.transform.localScale = Vector3.one;
        side.AddComponent<Image>().sprite = this.sideSp;
        side.transform.localPosition = Vector3.zero;
        side.GetComponent<Image>().SetNativeSize();
        side.GetComponent<Image>().raycastTarget = false;
        side.SetActive(true);
        //新物品显示小标签
        GameObject newLabel = new GameObject("label");
        newLabel.transform.SetParent(item.transform);
        newLabel.transform.localScale = Vector3.one;
        newLabel.AddComponent<Image>().sprite = this.newLabelSp;
        newLabel.transform.localPosition = labelPos;
        newLabel.GetComponent<Image>().SetNativeSize();
        newLabel.GetComponent<Image>().raycastTarget = false;
        // Stays hidden until CheckUpdate finds an unlocked entry whose seen flag is not 1.
        newLabel.SetActive(false);
        return item;
    }

    /// <summary>
    /// 创建新的Page GameObject
    /// </summary>
    /// <param name="root">挂载的父节点</param>
    /// <param name="id">挂载的Id</param>
    /// <returns>Page GameObject</returns>
    private GameObject CreatePage(Transform root,int id){
        // Each page is a 600 by 750 rect whose GridLayoutGroup places slots in child order, so a
        // slot's child index equals its index on the page.
        GameObject pageObj = new GameObject("page" + id);
        RectTransform rect = pageObj.AddComponent<RectTransform>();
        pageObj.transform.SetParent(root);
        pageObj.SetActive(false);
        pageObj.transform.localScale = Vector3.one;
        rect.sizeDelta = new Vector2(600,750);
        GridLayoutGroup grid = pageObj.AddComponent<GridLayoutGroup>();
        grid.padding = new RectOffset(10,10,0,0);
        grid.cellSize = this.cellSize;
        grid.spacing = this.spacing;
        return pageObj;
    }

    /// <summary>
    /// 检测物品解锁与否，及是否为新物品
    /// 根据条件修改内容
    /// </summary>
    private void CheckUpdate(){
        // Walks pages, then slots, and rebuilds the global id as i * perPage + j; with perPage 20,
        // page 1 slot 3 is id 23. Only state 1 reveals the thumbnail here, so entries in state 2
        // keep their lock cover in the grid.
        for (int i = 0; i < this.itemsRoot.childCount; i++)
        {
            Transform child = this.itemsRoot.GetChild(i);
            for (int j = 0; j < child.childCount; j++)
            {
                Transform grandChild = child.GetChild(j);
                int id = i * this.perPage + j;
                if(ES3.Load<int>(this.itemSource+this.GetItemIndex(id),0)==1){
                    GameObject item = grandChild.Find("mask/item").gameObject;
                    // Components are added only when absent, because OnEnable runs this method on
                    // every enable.
                    if(item.GetComponent<Image>()==null) item.AddComponent<Image>();
                    if(item.GetComponent<Button>()==null) item.AddComponent<Button>();
                    item.GetComponent<Image>().sprite = this.GetCQSprite(id);
                    // The lambda captures the loop-local id, so each button opens its own entry.
                    item.GetComponent<Button>().onClick.AddListener(()=>{
                        this.itemDetail.gameObject.SetActive(true);
                        this.ShowItemDetail(id);
                        ES3.Save<int>(this.newItemData+this.GetItemIndex(id),1);
                    });
                    item.SetActive(true);
                    grandChild.Find("locked").gameObject.SetActive(false);
                    // Items are fitted into itemSize with their aspect kept, while endings use
                    // their native size scaled by itemScale.
                    if(this.isItem){
                        item.GetComponent<RectTransform>().sizeDelta = this.itemSize;
                        item.GetComponent<Image>().preserveAspect = true;
                        item.transform.localScale = Vector3.one;
                    }else{
                        item.GetComponent<Image>().SetNativeSize();
                        item.transform.localScale = this.itemScale;
                    }
                    // A missing seen flag loads as 0, so a newly unlocked entry shows the label.
                    if(ES3.Load<int>(this.newItemData+this.GetItemIndex(id),0)==0){
                        grandChild.Find("label").gameObject.SetActive(true);
                    }else{
                        grandChild.Find("label").gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// 展示物品详细信息
    /// </summary>
    /// <param name="id">物品Id</param>
    private void ShowItemDetail(int id){
        // Stored first so the navigation and ad buttons act on this entry. Panel swiping stays off
        // until TrunOffDetailPanel turns it back on.
        this.nowItemId = id;
        //设置panel不可滑动
        this.panel.GetComponent<PanelController>().slideEnable = false;
        if(this.isItem){
            // The text asset is split again on each call and line id is taken. The ad-unlocked
            // branch reads field 2, so that line needs at least three tab-separated fields.
            string[] itemdetail = this.itemsListTxt.text.Split('\n')[id].Split('\t');
            if(ES3.Load<int>(this.itemSource+this.GetItemIndex(id),0)==1){
                //当前物品解锁
                this.itemDetail.Find("bg/mask/Item").GetComponent<Image>().sprite = this.GetCQSprite(id);
                this.itemDetail.Find("TextBG/Text").GetComponent<Text>().text = itemdetail[1];
                this.itemDetail.Find("Desc/Text").GetComponent<Text>().text = itemdetail[0];
                this.itemDetail.Find("ADBtn").gameObject.SetActive(false);
                this.itemDetail.Find("Desc").gameObject.SetActive(true);
                //不是新物品，无需刷新界面
                if(ES3.Load<int>(this.newItemData+this.GetItemIndex(id),0)==1){
                    return;
                }else{
                    // The first view of an unlocked entry saves its seen flag and hides its grid
                    // label. The label is found at page id / perPage, child id % perPage; for
                    // example, id 23 with perPage 20 is page 1, child 3.
                    ES3.Save<int>(this.newItemData+this.GetItemIndex(id),1);
                    //刷新节点
                    this.itemsRoot.GetChild(id/this.perPage).GetChild(id%this.perPage).Find("label").gameObject.SetActive(false);
                }
            }else if(ES3.Load<int>(this.itemSource+this.GetItemIndex(id),0)==2){
                //当前物品已经通过广告解锁
                this.itemDetail.Find("bg/mask/Item").GetComponent<Image>().sprite = this.lockedItemSp;
                // The ad-unlocked view keeps the lock sprite but shows field 2.
                this.itemDetail.Find("TextBG/Text").GetComponent<Text>().text = itemdetail[2].Replace('#','\n');
                this.itemDetail.Find("Desc/Text").GetComponent<Text>().text = itemdetail[0];
                this.itemDetail.Find("ADBtn").gameObject.SetActive(false);
                this.itemDetail.Find("Desc").gameObject.SetActive(true);
                return;
            }else{
                //未解锁
                this.itemDetail.Find("bg/mask/Item").GetComponent<Image>().sprite = this.lockedItemSp;
                // Locked entries show the ad button instead of the description; PlayAD then
                // unlocks the entry held in nowItemId.
                this.itemDetail.Find("TextBG/Text").GetComponent<Text>().text = "未解锁";
                this.itemDetail.Find("ADBtn").gameObject.SetActive(true);
                this.itemDetail.Find("Desc").gameObject.SetActive(false);
                return;
            }
        }else{
            string[] endDetail = this.itemsListTxt.text.Split('\n')[id].Split('\t');
            if(ES3.Load<int>(this.itemSource+this.GetItemIndex(id),0)==1){
                //当前物品解锁
                this.itemDetail.Find("bg/mask/Item").GetComponent<Image>().sprite = this.GetCQSprite(id);
                // The same detail image node is reused across calls, so endings set its scale on
                // every branch: 1 when unlocked, 1.2 otherwise.
                this.itemDetail.Find("bg/mask/Item").transform.localScale = Vector3.one;
                this.itemDetail.Find("TextBG/Text").GetComponent<Text>().text = endDetail[1];
                this.itemDetail.Find("Desc/Text").GetComponent<Text>().text = endDetail[0];
                this.itemDetail.Find("ADBtn").gameObject.SetActive(false);
                this.itemDetail.Find("Desc").gameObject.SetActive(true);
                //不是新物品，无需刷新界面
                if(ES3.Load<int>(this.newItemData+this.GetItemIndex(id),0)==1){
                    return;
                }else{
                    ES3.Save<int>(this.newItemData+this.GetItemIndex(id),1);
                    //刷新节点
                    this.itemsRoot.GetChild(id/this.perPage).GetChild(id%this.perPage).Find("label").gameObject.SetActive(false);
                }
            }else if(ES3.Load<int>(this.itemSource+this.GetItemIndex(id),0)==2){
                //当前物品已通过广告解锁
                this.itemDetail.Find("bg/mask/Item").GetComponent<Image>().sprite = this.lockedItemSp;
                this.itemDetail.Find("bg/mask/Item").transform.localScale = new Vector3(1.2f,1.2f,1.0f);
                Debug.Log(endDetail[2]);
                this.itemDetail.Find("TextBG/Text").GetComponent<Text>().text =endDetail[2].Replace('#','\n');
                this.itemDetail.Find("Desc/Text").GetComponent<Text>().text = endDetail[0];
                this.itemDetail.Find("ADBtn").gameObject.SetActive(false);
                this.itemDetail.Find("Desc").gameObject.SetActive(true);
                return;
            }
            else{
                //当前物品未解锁
                this.itemDetail.Find("bg/mask/Item").GetComponent<Image>().sprite = this.lockedItemSp;
                this.itemDetail.Find("bg/mask/Item").transform.localScale = new Vector3(1.2f,1.2f,1.0f);
                this.itemDetail.Find("TextBG/Text").GetComponent<Text>().text = "未解锁";
                this.itemDetail.Find("ADBtn").gameObject.SetActive(true);
                this.itemDetail.Find("Desc").gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// 关闭详细信息面板
    /// </summary>
    public void TrunOffDetailPanel(){
        // Restores the panel swiping that ShowItemDetail turned off.
        this.panel.GetComponent<PanelController>().slideEnable = true;
        this.itemDetail.gameObject.SetActive(false);
    }

    /// <summary>
    /// 根据Id获取物品或终结图片
    /// </summary>
    /// <param name="id">物品或终结Id</param>
    /// <returns></returns>
    private Sprite GetCQSprite(int id){
        if(this.isItem){
            // CQ maps the entry id to a sprite index, and GetItemIndex uses that same index as the
            // save key suffix.
            return CQ.instance.items[CQ.instance.GetItemIndexSpriteIndex(id)];
        }else{
            return CQ.instance.ends[CQ.instance.GetEndIndexSpriteIndex(id)];
        }
    }

    /// <summary>
    /// 根据Id获取主页中物品或终结节点的Index
    /// </summary>
    /// <param name="id">物品或终结Id</param>
    /// <returns>物品或终结节点的Index</returns>
    private int GetItemIndex(int id){
        if(this.isItem){
            return CQ.instance.GetItemIndexSpriteIndex(id);
        }else{
            return CQ.instance.GetEndIndexSpriteIndex(id);
        }
    }

    /// <summary>
    /// Stops at id 0, the first slot built by Init.
    /// </summary>
    public void PreItemClick(){
        if(this.nowItemId<=0)
            return;
        this.ShowItemDetail(this.nowItemId-1);
    }

    public void NextItemClick(){
        // The upper bound is the split's element count minus one, which matches the last slot
        // created in Awake.
        if(this.nowItemId>=this.itemsListTxt.text.Split('\n').Length-1)
            return;
        this.ShowItemDetail(this.nowItemId+1);
    }

    /// <summary>
    /// The unlock is saved in ShowRewardVideo's completion callback, so state 2 is set only when
    /// the video is watched to the end.
    /// </summary>
    public void PlayAD(Transform ADPanel){
        // When no reward video is ready, a message is shown and the confirmation panel closes
        // without saving anything. Otherwise the panel closes as soon as ShowRewardVideo returns,
        // separately from the callback.
        if(this.adm.IsRewardVideoReady){
            // The callback sends the event, saves state 2 for nowItemId and redraws the detail
            // panel, which then takes the ad-unlocked branch.
            this.adm.ShowRewardVideo(()=>{
                tdc.OnEvent("激励视频");
                print("统计数据发送完成");
                //设置已解锁状态
                ES3.Save<int>(this.itemSource+this.GetItemIndex(this.nowItemId),2);
                //刷新界面
                this.ShowItemDetail(this.nowItemId);
            });
        }else{
            GamePanelManager.instance.ShowMessage("广告加载失败，请检查网络");
            ADPanel.gameObject.SetActive(false);
            return;
        }
        //关闭确认面板
        ADPanel.gameObject.SetActive(false);
    }
}
