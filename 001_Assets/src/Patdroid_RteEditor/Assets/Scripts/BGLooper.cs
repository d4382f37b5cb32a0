/*
 * Scrolls the main texture of a renderer sideways to make a looping background, at the chosen
 * user's oksSpeed and toward a side set by neglectSide. Start moves the object to z = 10, reads
 * the current texture offset and deactivates the object when the speed is not positive. Update
 * then moves the offset a little each frame.
 */
using DG.Tweening;
using UnityEngine;

public class BGLooper : MonoBehaviour {

    private Material mat;   
    private Vector2 offset = Vector2.zero;
    private float speed = 1f;
    private HA_NeglectSide neglectSide = HA_NeglectSide.nsLeft;
    
    public void SetSpeed(float aSpeed)
    {
        // Only the size of the speed is kept; the direction comes from neglectSide.
        speed = Mathf.Abs(aSpeed);
    }

    public void SetNeglectSide(HA_NeglectSide aNeglectSide)
    {
        neglectSide = aNeglectSide;
    }

	void Start () {
        Vector3 myPos = transform.position;
        myPos.z = 10;
        transform.position = myPos;
        mat = GetComponent<Renderer>().material;
        offset = mat.GetTextureOffset("_MainTex");
        if (HA_User.GetChoosen != null)
        {
            float OksSpeed = HA_User.GetChoosen.patient.oksSpeed;
            gameObject.SetActive(OksSpeed > 0);
            if (OksSpeed > 0)
            {
                SetNeglectSide(HA_User.GetChoosen.patient.neglectSide);
                SetSpeed(OksSpeed);
            }
        }
    }
	
	void Update () {
        if (gameObject.activeInHierarchy)
        {
            float x;
            switch (this.neglectSide)
            {
                case HA_NeglectSide.nsLeft:
                    x = this.speed / 4f;
                    break;
                case HA_NeglectSide.nsRight:
                    x = -this.speed / 4f;
                    break;
                default:
                    return;
            }
            // The offset moves speed / 4 UV units per second, so speed 2 gives 0.5 per second.
            // nsLeft moves it toward +x, nsRight toward -x, and any other side leaves it still.
            offset.x += x * Time.deltaTime;
            mat.SetTextureOffset("_MainTex", offset);
        }
    }
}
