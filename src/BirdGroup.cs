/*
 * Tracks the birds of a group. The first bird to fly gives every other bird a delay based on its
 * squared distance from that bird, and later flights are ignored.
 */
using UnityEngine;
using System.Collections.Generic;

public class BirdGroup : MonoBehaviour
{
    bool groupScared;
    List<SmallBird> birds = new List<SmallBird>();

    public void AddBird( SmallBird b )
    {
        birds.Add(b);
    }

    public void BirdFlew(SmallBird birdFlew)
    {
        if ( groupScared )
        {
            return;
        }

        for ( int i = 0; i < birds.Count; ++i )
        {
            if ( birds[i] != birdFlew )
            {
                Vector3 diff = birds[i].transform.position - birdFlew.transform.position;
                // A bird 4 units away gets 16 * 0.0125 = 0.2.
                birds[i].SetFlyDelaySqr( diff.sqrMagnitude * 0.0125f );
            }
            
        }
        groupScared = true;
    }
}
