/*
 * Plain data holder with a single list of placed-object project strings.
 */
using System.Collections.Generic;

namespace WelmeTor.Integration.Unity
{
    public class CustomizationData
    {
        public List<string> PlacedObjectProjects;
    }
}
