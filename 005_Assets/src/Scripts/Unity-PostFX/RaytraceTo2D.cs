using System.Collections.Generic;
using UnityEngine;






public class RaytraceTo2D : MonoBehaviour
{

    public bool doALotNow;


    // For testing truly massive loads to measure performance, perhaps leak detection - certainly not real-time use, can freeze scene
    public int doALotNumberOfRayCasts = 4000000;

    public float MaxDistance = 10f;

    public int NumberOfRayCasts = 100;

    public LayerMask layerMask = 0;

    List<Vector3> _verts = new List<Vector3>();


    void DoRaycasts()
    {
        var p = this.transform.position;

        // The list holds only the vertices of the latest batch.
        _verts.Clear();
        for (int i = 0; i < NumberOfRayCasts; i++)
        {

        }
    }



    // Update is called once per frame
    void Update()
    {




        if(doALotNow)
        {
            // The flag is cleared first, so each toggle runs the burst once.
            doALotNow = false;

            // Integer division: 4000000/100 gives 40000 calls. A NumberOfRayCasts of 0 throws
            // here.
            int count = doALotNumberOfRayCasts/NumberOfRayCasts;
            for (int i = 0; i < count; i++)
            {
                DoRaycasts();
            }
        }









        // Runs every frame, in addition to any burst.
        DoRaycasts();
    }
}
