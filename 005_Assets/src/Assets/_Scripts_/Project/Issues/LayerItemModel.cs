/*
 * Holds one row of the layer list, drawn as either a project or a layer, with the flags the
 * adapter reads when it binds the row.
 */
using System.Collections.Generic;

namespace WelmeTor.UnityApp.UI
{
    public class LayerItemModel 
    {

        public string LayerName;
        public bool IsIndented = false;
        public bool IsEnabled = true;
        public bool IsExpanded = true;
        public bool IsProject = false;
        public List<string> linkedLayers = new List<string>();
        public int currIndex = 0;
    }
}
