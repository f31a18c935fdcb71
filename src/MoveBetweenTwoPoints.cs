/*
 * Moves the object back and forth between Point1 and Point2, swapping the endpoints after each
 * leg. Each leg lasts moveTime seconds, except the first after enabling, which covers the full
 * distance in a random fraction of moveTime.
 */
using UnityEngine;

public class MoveBetweenTwoPoints : MonoBehaviour
{
    public Vector3 Point1;
    public Vector3 Point2;
    public float moveTime;
    private float startTime;
    private float targetTime;

    void OnEnable()
    {
        startTime = Time.time;
        targetTime = startTime + moveTime;
        targetTime = Mathf.Lerp(startTime, targetTime, Random.Range(0.0f, 1.0f));
    }

    void Update()
    {
        var lerp = (Time.time - startTime) / (targetTime - startTime);
        transform.position = Vector3.Lerp(Point1, Point2, lerp);

        if (lerp > 1.0f)
        {
            var temp = Point1;
            Point1 = Point2;
            Point2 = temp;

            startTime = Time.time;
            targetTime = startTime + moveTime;
        }
    }
}
