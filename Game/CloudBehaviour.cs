/*
 * Drifts a cloud leftward. Once it passes x = -2848, it wraps back to x = 3000 with a new height,
 * scale, flip and speed. The speed is a random -3 to -6 scaled by fixedToSeconds, which gives -90
 * to -180 units per second.
 */
using UnityEngine;

public class CloudBehaviour : MonoBehaviour {
	
	//velocity in px/sec
	public float xVelocity;
	public float yVelocity;
    public float xAcceleration;
    public float yAcceleration;
    private const float fixedToSeconds = 30f;

	// Use this for initialization
	void Start () {
	// The cloud starts at a random point across x from -2048 to 2048 and y from -1000 to 1000.
	transform.localPosition = new Vector3(Random.value*4096f-2048f,Random.value*2000f-1000f,-3.9f);
    float tmpScale = 1f+Random.value;
    // Random.Range(0, 10) returns 0 to 9, half of them even, so each axis is flipped half the
    // time. At start an unflipped y keeps scale 1. At respawn it uses tmpScale.
    transform.localScale=new Vector3(Random.Range(0,10)%2==0 ? -tmpScale : tmpScale, Random.Range(0,10)%2==0 ? -tmpScale : 1, 1);
    xVelocity=(-3f -Random.value*3)*fixedToSeconds;
    PackedSprite ps=GetComponent<PackedSprite>();
    if(ps!=null){
      ps.SetFrame(0,Random.Range(0,3));
    }
    

    
    }

	// Update is called once per frame
	void Update () {
	// Only xVelocity moves the cloud. yVelocity and the accelerations are never read.
	transform.localPosition+=new Vector3(xVelocity*Time.deltaTime,0,0);
    if(transform.localPosition.x<-2848)
    {
        float tmpScale = 1f+Random.value;
        transform.localPosition = new Vector3(3000,Random.value*2000f-1000f,-3.9f);
        transform.localScale=new Vector3(Random.Range(0,10)%2==0 ? -tmpScale : tmpScale, Random.Range(0,10)%2==0 ? -tmpScale : tmpScale, 1);             
        xVelocity=(-3f -Random.value*3)*fixedToSeconds;
    }

    }
}
