using UnityEngine;

public class MenuCameraController : MonoBehaviour
{
    public float speed = 1.0f;
    public Renderer outerLeft;
    public Renderer outerRight;
    private Vector3 origin; //First Mouse pos
    private Vector3 difference; //Current mouse pos relative to the camera
    private Vector3 newPos;
    private Camera cam;
    private bool auto = false;
    private Vector3 startMarker;
    private Vector3 endMarker;
    private float startTime;
    private float journeyLength;
    
    // Start is called before the first frame update
    void Start()
    {
        cam = GetComponent<Camera>();
        newPos = transform.position;
    }

    // Update is called once per frame
    void Update()
    {
        if (!auto)
        {
            if (Input.GetMouseButtonDown(0))
            {
                origin = MousePos();
            }
            
            if (Input.GetMouseButton(0))
            {
                // The mouse is taken relative to the camera so the grabbed point stays under the
                // cursor. E.g. origin.x 5, camera at 0, pointer now at 3 gives x 2.
                difference = (MousePos()) - transform.position;
                // Difference of x between origin and difference goes to new x
                // Y is set to 0, z stays the same
                newPos = new Vector3((origin.x-difference.x), 0, transform.position.z);
            }
        }
        else
        {
            // Speed is in world units per second, so a 10 unit trip at speed 2 takes 5 seconds.
            float distCovered = (Time.time - startTime) * speed;
            // Fraction of journey completed equals current distance divided by total distance.
            float fractionOfJourney = distCovered / journeyLength;
            // Set position
            newPos = Vector3.Lerp(startMarker, endMarker, fractionOfJourney);
            if (fractionOfJourney >= 1)
            {
                auto = false;
            }
        }

        if (newPos != transform.position)
        {
            // An on-screen outer edge only lets the camera move away from it; with neither edge
            // visible it moves freely. A blocked step also ends any glide.
            if ((newPos.x > transform.position.x && outerLeft.isVisible) || 
                (newPos.x < transform.position.x && outerRight.isVisible) || 
                (!outerRight.isVisible && !(outerLeft.isVisible)))
            {
                transform.position = newPos;
            }
            else
            {
                auto = false;
            }
        }
    }

    private Vector3 MousePos()
    {
        return cam.ScreenToWorldPoint(Input.mousePosition);
    }

    // Function to move the camera to a certain position, called after button click
    public void SetCameraPos(Vector3 pTargetPos)
    {
        startMarker = transform.position;
        endMarker = pTargetPos;
        // Skipping an unchanged target keeps journeyLength from being zero in the division.
        if (endMarker != startMarker)
        {
            startTime = Time.time;
            journeyLength = Vector3.Distance(startMarker, endMarker);
            auto = true;
        }
    }

    public void SetCameraPos(string pAxis, float pValue)
    {
        float retX = transform.position.x;
        float retY = transform.position.y;
        float retZ = transform.position.z;
        // Any other axis name leaves the position unchanged, so no glide starts.
        switch (pAxis)
        {
            case "x":
                retX = pValue;
                break;
            case "y":
                retY = pValue;
                break;
            case "z":
                retZ = pValue;
                break;
        }
        SetCameraPos(new Vector3(retX, retY, retZ));
    }

    public void SetCameraPosX(float pValue)
    {
        SetCameraPos("x", pValue);
    }
}
