/*
 * Declares an empty component that adds no behaviour to its game object.
 */
using UnityEngine;
using atrophy;

public class TestTutorials : MonoBehaviour {
}
