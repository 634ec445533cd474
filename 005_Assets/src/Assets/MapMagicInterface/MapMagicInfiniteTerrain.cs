/*
 * Unity component whose enable and disable callbacks are empty, so attaching it adds no behaviour.
 */
using UnityEngine;

namespace AwesomeTechnologies.External.MapMagicInterface
{
    public class MapMagicInfiniteTerrain : MonoBehaviour
    {
        private void OnDisable()
        {
        }

        private void OnEnable()
        {
        }
    }
}
