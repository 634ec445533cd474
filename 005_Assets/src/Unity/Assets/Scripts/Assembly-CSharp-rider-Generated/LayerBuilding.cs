/*
 * Shows or hides the parts of a building model to match a construction stage. Assigning Stage
 * stores the value and calls SetBuildingStage, which switches the crossbar, ceiling and wall roots
 * on or off and passes a flag to every BuildingColumn under the column root. Each later stage
 * keeps the earlier parts visible and adds one more.
 */
namespace WelmeTor.UnityApp.Simulation
{
    public class LayerBuilding : UnityEngine.MonoBehaviour
    {
        public UnityEngine.Transform ColumnRoot;
        public UnityEngine.Transform WallRoot;
        public UnityEngine.Transform CrossbarRoot;
        public UnityEngine.Transform CeilingRoot;
        private BuildingStage stage;

        public BuildingStage Stage
        {
            get
            {
                return stage;
            }
            set
            {
                stage = value;
                // Runs on every assignment, even when the value is unchanged, so reassigning
                // reapplies the stage.
                SetBuildingStage(stage);
            }
        }

        public void SetBuildingStage(BuildingStage Stage)
        {
            // A value not listed below matches no case and leaves the scene as it is.
            switch (Stage)
            {
                // Only this stage passes true to each column's Replace and leaves ColumnRoot's
                // active state untouched.
                case BuildingStage.OnlyColumns:
                    ApplyColumns(false, true);
                    SetRootActive(CrossbarRoot, false);
                    SetRootActive(CeilingRoot, false);
                    SetRootActive(WallRoot, false);
                    break;
                case BuildingStage.ColumnsAndCrossbars:
                    ApplyColumns(true, false);
                    SetRootActive(CrossbarRoot, true);
                    SetRootActive(CeilingRoot, false);
                    SetRootActive(WallRoot, false);
                    break;
                case BuildingStage.ColumnsAndCrossbarsAndCeilings:
                    ApplyColumns(true, false);
                    SetRootActive(CrossbarRoot, true);
                    SetRootActive(CeilingRoot, true);
                    SetRootActive(WallRoot, false);
                    break;
                case BuildingStage.ColumnsAndCrossbarsAndCeilingsAndWalls:
                    ApplyColumns(true, false);
                    SetRootActive(CrossbarRoot, true);
                    SetRootActive(CeilingRoot, true);
                    SetRootActive(WallRoot, true);
                    break;
            }
        }

        private void ApplyColumns(bool activateRoot, bool replace)
        {
            if (ColumnRoot == null)
            {
                return;
            }
            // Activation comes before the child search because GetComponentsInChildren without
            // includeInactive skips inactive objects.
            if (activateRoot)
            {
                ColumnRoot.gameObject.SetActive(true);
            }
            foreach (BuildingColumn column in ColumnRoot.GetComponentsInChildren<BuildingColumn>())
            {
                column.Replace(replace);
            }
        }

        private static void SetRootActive(UnityEngine.Transform root, bool active)
        {
            // A root left unassigned is skipped, so its stage simply shows nothing for that part.
            if (root != null)
            {
                root.gameObject.SetActive(active);
            }
        }
    }
}
