using System;

namespace WelmeTor.UnityApp.UI
{
    /// <summary>
    /// Data for one row of the generic list. The view holder looks it up by item index when the row
    /// is clicked.
    /// </summary>
    public class GenericItemModel
    {
        /// <summary>
        /// 附加数据
        /// </summary>
        public object Data;
        /// <summary>
        /// 項目的標題
        /// </summary>
        public string Title;
        /// <summary>
        /// 項目是否選中
        /// </summary>
        public bool Selected;
        /// <summary>
        /// 當項目點擊時觸發的函數
        /// </summary>
        public Action<object> OnClickAction;
    }
}
