/*
 * Keeps the sprite hidden for 0.1 s after each enable. Each frame it copies target's x scale and
 * sets local x to 1.56 times that, keeping y and z from Start; e.g. scale -1 gives x = -1.56.
 */
using UnityEngine;

public class Xiajierxiedde : MonoBehaviour {

    public Transform target;
    private Vector3 scale;
    private Vector3 pos;

    void Awake()
    {
        GetComponent<SpriteRenderer>().enabled = false;
    }

    void OnEnable()
    {
        GetComponent<SpriteRenderer>().enabled = false;
        Invoke("Show", 0.1f);
    }

    void Start () {
        scale = new Vector3(transform.localScale.x, transform.localScale.y, transform.localScale.z);
        pos = new Vector3(transform.localPosition.x, transform.localPosition.y, transform.localPosition.z);
    }

    void Update () {
        scale.x = target.localScale.x;
        pos.x = 1.56f * scale.x;
        transform.localScale = scale;
        transform.localPosition = pos;
	}

    void Show()
    {
        GetComponent<SpriteRenderer>().enabled = true;
    }
}
