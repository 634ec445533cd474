// Stand-in for the Online Maps core's buildings manager (absent from the repository).
using UnityEngine;

public partial class OnlineMapsBuildings : MonoBehaviour
{
}
