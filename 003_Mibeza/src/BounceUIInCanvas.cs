/*
 * Bounces a RectTransform diagonally inside a rectangle. topLeftBound serves as the minimum and
 * bottomRightBound as the maximum on both axes.
 */
using UnityEngine;
using UnityEngine.UI;

using Mibeza.Avatars;
using Mibeza.Utility;

public class BounceUIInCanvas : MonoBehaviour {

    [SerializeField]
    private Vector2 topLeftBound;

    [SerializeField]
    private Vector2 bottomRightBound;

    [SerializeField]
    private RectTransform target; // only use RectTransform target

    [SerializeField]
    private float speed;

    private Vector3 direction;

    private Vector3 pos;

    // Start is called before the first frame update
    private void Start() {
        pos = new Vector3(Random.Range(topLeftBound.x, bottomRightBound.x), Random.Range(topLeftBound.y, bottomRightBound.y), 0);
        // Both components are 1, so each axis moves at speed units per second and the diagonal at
        // about 1.41 times speed.
        direction = new Vector3(1,1,0);
        target.anchoredPosition3D = pos;
    }

    // Update is called once per frame
    private void Update() {
        pos += direction * (Time.deltaTime * speed);

        // Reflect and clamp to the edge so an overshoot can't carry past it; e.g. x 105 with
        // maximum 100 becomes 100, moving left.
        if(pos.x >= bottomRightBound.x)
        {
            direction.x *= -1;
            pos.x = bottomRightBound.x;
        }

        if(pos.x <= topLeftBound.x)
        {
            direction.x *= -1;
            pos.x = topLeftBound.x;
        }

        if(pos.y >= bottomRightBound.y)
        {
            direction.y *= -1;
            pos.y = bottomRightBound.y;
        }

        if(pos.y <= topLeftBound.y)
        {
            direction.y *= -1;
            pos.y = topLeftBound.y;
        }
        target.anchoredPosition3D = pos;
    }
}
