/*
 * Scrolls credits at a constant speed in a chosen direction, jumping back to the start position
 * whenever IsVisibleFrom reports the rect as not visible from the credit camera.
 */
using UnityEngine;
using UnityEngine.UI;


	public class credit : MonoBehaviour 
	{
    Vector3 originalPosition = new Vector3(0,0,0);
    public Camera cameraCredit;
    public RectTransform rectTransform;
    public Direction _direction;
    public float _speed;
    Vector3 _vector;
    bool check;
		// Use this for initialization
		void Start () 
		{
        // Captured once in Start, so this is where every loop restarts.
        originalPosition = this.transform.position;
        switch (_direction)
        {
            case Direction.Up:
                _vector = Vector3.up * _speed;
                break;
            case Direction.Down:
                _vector = Vector3.down * _speed;
                break;
            case Direction.Left:
                _vector = Vector3.left * _speed;
                break;
            case Direction.Right:
                _vector = Vector3.right * _speed;
                break;
            // An unmatched direction leaves _vector at zero, so nothing moves.
            default:
                break;
        }
		}

		// Update is called once per frame
		void Update ()
        {
        check = rectTransform.IsVisibleFrom(cameraCredit);
        if(check == false)
            this.transform.position = originalPosition;
        // Multiplying by deltaTime makes _speed units per second; e.g. a speed of 50 with Up moves
        // 50 units each second.
        this.transform.Translate(_vector * Time.deltaTime);
        }
	}
