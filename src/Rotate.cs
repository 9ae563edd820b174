using UnityEngine;

public class Rotate : MonoBehaviour
{
    private Vector3 angle;

	/// <summary>
	/// Starts from the current rotation, so the spin continues from the placed pose.
	/// </summary>
	void Start()
    {
        angle = transform.eulerAngles;
    }

    // Update is called once per frame
    void Update()
    {
        // Adds 100 degrees per second, for example 2 degrees in a 0.02 s frame.
        angle.y += Time.deltaTime * 100;
        transform.eulerAngles = angle;
    }
}
