/*
 * Holds the collection's item and end sprites; the Get methods read an index table and throw when
 * the index is outside it.
 */
using UnityEngine;

/// <summary>
/// 收藏的物品和结局图片。收藏列表中的位置通过下标表对应到图片的下标。
/// </summary>
public class CQ : MonoBehaviour
{
    public static CQ instance;

    public Sprite[] items;
    public Sprite[] ends;

    public int[] itemSpriteIndexes;
    public int[] endSpriteIndexes;

    void Awake()
    {
        instance = this;
    }

    public int GetItemIndexSpriteIndex(int index)
    {
        return itemSpriteIndexes[index];
    }

    public int GetEndIndexSpriteIndex(int index)
    {
        return endSpriteIndexes[index];
    }
}
