using System.Collections.Generic;

using UnityEngine;



public class LightFlickerEffect : MonoBehaviour

{

    [Tooltip("How much amplitude will the randomness have; 0 = no flicker")]

    [Range(0f, 1f)]

    public float amplitude = 0.2f;



    [Tooltip("How much to smooth out the randomness; lower values = sparks, higher = lantern")]

    [Range(1, 50)]

    public int smoothing = 5;



    private float minIntensity;

    private float maxIntensity = 1f;

    private float initialIntensity;



    // Continuous average calculation vars

    private Queue<float> smoothQueue;

    /// <summary>
    /// Running sum of the queued samples, so the average needs no loop over the queue.
    /// </summary>
    private float lastSum = 0; // for continuous average calculation



    public void Reset()

    {

        // Clear the queue

        smoothQueue?.Clear();

        lastSum = 0;

    }



    void Start()

    {

        // Read once here; Update overwrites the intensity every frame, so later outside changes do
        // not persist.
        initialIntensity = GetComponent<Light>().intensity;

        smoothQueue = new Queue<float>(smoothing);

    }



    void Update()

    {

        // If the Light component is null, we probably deleted it

        if (GetComponent<Light>() == null)

            return;



        // Pop off an item if too big

        while (smoothQueue.Count >= smoothing)

        {

            // Trims to smoothing-1 entries before the new sample is added, so the average spans at
            // most smoothing frames; a while also copes with smoothing lowered at runtime.
            lastSum -= smoothQueue.Dequeue();

        }



        // Generate random value within amplitude range

        minIntensity = initialIntensity * (1f - amplitude);

        maxIntensity = initialIntensity * (1f + amplitude);



        // Example: base 2, amplitude 0.2 gives a range of 1.6 to 2.4; amplitude 0 pins it at 2.
        float newValue = UnityEngine.Random.Range(minIntensity, maxIntensity);

        // Push the new value in queue

        smoothQueue.Enqueue(newValue);



        // Assign to lastSum for continuous average calc

        lastSum += newValue;



        // Assign light intensity to average continuously

        GetComponent<Light>().intensity = lastSum / smoothQueue.Count;

    }

}
