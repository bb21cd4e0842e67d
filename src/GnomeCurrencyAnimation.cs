/*
 * Flies a spawned crystal up to a random point, then 0.5 units higher, and then destroys it.
 */
using UnityEngine;

public class GnomeCurrencyAnimation : MonoBehaviour
{
    private Vector3 _start;
    private Vector3 _end1;
    private Vector3 _end2;

    private float _lerp1;
    private float _lerp2;
    
    private void Start()
    {

        _lerp1 = 0f;
        _lerp2 = 0f;
        
        _start = gameObject.transform.position;
        
        // The first target is up to 1 unit to either side and 1.75 to 2.5 units above the start,
        // with z set to 0.
        _end1 = new Vector3(gameObject.transform.position.x + Random.Range(-1f, 1f), gameObject.transform.position.y + Random.Range(0.75f, 1.5f) + 1f);
        _end2 = new Vector3(_end1.x, _end1.y + 0.5f);
        
    }

    private void Update()
    {
        if (_lerp1 < 1f)
        {
            // Dividing by the leg length gives a steady 1.5 units per second, so a 2-unit leg
            // takes about 1.33 s.
            _lerp1 += Time.deltaTime / Vector3.Distance(_end1, _start) * 1.5f;
            gameObject.transform.position = Vector3.Lerp(_start, _end1, _lerp1);
        }
        else
        {
            _lerp2 += Time.deltaTime / Vector3.Distance(_end1, _end2) * 1.5f;
            gameObject.transform.position = Vector3.Lerp(_end1, _end2, _lerp2);

            if (_lerp2 > 1f)
            {
                Destroy(gameObject);
            }
        }

    }


}
