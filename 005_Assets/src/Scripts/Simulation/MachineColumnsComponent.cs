/*
 * Rebuilds a crane's mast as a stack of column instances under the parent's transform, then places
 * the optional top and elevator pieces at the height the stack reached. Operate clears first, so
 * the parent's heightActual restarts at zero and the stack grows until it reaches heightExpected.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace WelmeTor.UnityApp.Simulation {
    [System.Serializable]
    public class MachineColumnsComponent : WelmeTor.UnityApp.AssetsLibrary.BravaLiaMachineComponent {
        public FlatTowerCrane parent;
        public GameObject columnPrefab;
        public GameObject columnTopPrefab;
        public GameObject columnElevatorPrefab;
        public bool useCustomSize;
        public Vector2 customSize;
        public float columnWidth = 1f;
        public float columnHeight = 1f;
        public List<GameObject> columns = new List<GameObject>();
        public GameObject top;
        public GameObject elevator;

        public override void Operate() {

            ClearColumns();
            BuildColumnsLayout();
        }

        public void BuildColumnsLayout() {

            // With a custom size of 2×3 and a column 1 wide and 1.5 tall, each column scales by 2
            // on both axes, so each one adds 1.5×2 = 3 to the height.
            float size_x = useCustomSize ? customSize.x / columnWidth : 1f;
            float size_y = useCustomSize ? customSize.y / columnHeight : 1f;

            // Each column is placed at the current height before that height grows, so the last
            // column may overshoot heightExpected.
            while (parent.heightActual < parent.heightExpected) {

                GameObject column = TransformHelpers.InstantiateChild(parent.transform, columnPrefab);
                column.transform.localScale = new Vector3(size_x, size_y, size_x);
                column.transform.localPosition += parent.transform.up.normalized * parent.heightActual;
                parent.heightActual += columnHeight * size_y;
                columns.Add(column);
                column.name = $"Column_{columns.Count}";

                // Stops after 1000 columns, which ends the loop even when the per-column step is
                // zero or negative.
                if (columns.Count > 999) break;
            }

            if (columnTopPrefab != null) {

                top = TransformHelpers.InstantiateChild(parent.transform, columnTopPrefab);
                // The top and elevator use the horizontal scale on every axis.
                top.transform.localScale = new Vector3(size_x, size_x, size_x);
                top.transform.localPosition = parent.transform.up.normalized * parent.heightActual;
            }

            if (columnElevatorPrefab != null) {
                elevator = TransformHelpers.InstantiateChild(parent.transform, columnElevatorPrefab);
                elevator.transform.localScale = new Vector3(size_x, size_x, size_x);
                elevator.transform.localPosition = parent.transform.up.normalized * parent.heightActual;
            }
        }

        public void ClearColumns() {

            foreach (GameObject obj in columns)
                GameObject.DestroyImmediate(obj);
            if (elevator != null) GameObject.DestroyImmediate(elevator);
            if (top != null) GameObject.DestroyImmediate(top);

            columns.Clear();
            elevator = null;
            top = null;
            // Resetting the height lets the next build start from the base.
            parent.heightActual = 0f;
        }

    }
}
