// Stand-in for the NGUI widget library: UISoundVolume, a slider companion for the sound volume (no members are called).
using UnityEngine;

public class UISoundVolume : MonoBehaviour
{
}
