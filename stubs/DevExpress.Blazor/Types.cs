// Stand-in for the DevExpress.Blazor UI library (not served): enums, event arguments, template contexts and interfaces the app uses.
using DevExpress.Data.Filtering;
using Microsoft.AspNetCore.Components;

// A namespace only exists in an assembly through a type, hence the empty markers.
namespace DevExpress.Blazor.Internal { internal static class NamespaceMarker { } }
namespace DevExpress.Blazor.Localization { internal static class NamespaceMarker { } }

namespace DevExpress.Blazor
{
    public enum BindValueMode { OnLostFocus, OnInput, OnDelayedInput }
    public enum ButtonRenderStyle { Primary, Secondary, Success, Danger }
    public enum ButtonRenderStyleMode { Contained, Outline }
    public enum CaptionPosition { Horizontal, Vertical }
    public enum CheckBoxContentAlignment { Left }
    public enum CheckType { Checkbox, Switch, CheckBox = Checkbox }
    public enum DataEditorClearButtonDisplayMode { Never, Auto }
    public enum DataGridFilteringMode { Contains }
    public enum DropDownDirection { Down, Up, SouthWest, BottomLeft, TopEnd, Auto }
    public enum GridColumnFilterMode { DisplayText, Value }
    public enum GridColumnResizeMode { NextColumn }
    public enum GridColumnSortOrder { None, Ascending, Descending }
    public enum GridEditMode { EditForm }
    /// <summary>
    /// Only DataRow exists here; the library's GridElementType has many more values, such as cell
    /// and header types, so customizing other elements cannot be written against this stub.
    /// </summary>
    public enum GridElementType { DataRow }
    public enum GridFilterMenuButtonDisplayMode { Never, Always }
    public enum GridFilterRowOperatorType { GreaterOrEqual, LessOrEqual }
    public enum GridSelectionMode { Single, Multiple }
    public enum GridTextAlignment { Center }
    public enum GroupExpandButtonDisplayMode { Start }
    public enum ItemCaptionAlignment { All }
    public enum ListBoxSelectionMode { Single, Multiple }
    public enum ListRenderMode { Virtual }
    public enum ListSearchMode { AutoSearch }
    public enum PagerNavigationMode { NumericButtons, InputBox }
    public enum SizeMode { Small, Medium, Large }
    public enum TabsPosition { Top, Left }
    public enum ToolbarItemAlignment { Left, Right }
    public enum ToolbarItemRenderStyleMode { Contained, Outline }
    public enum ToolbarRenderStyleMode { Contained, Plain }
    public enum VerticalAlignment { Center, Top }

    public interface IPopupElementInfo { EventCallback CloseCallback { get; } }
    public interface IToolbarItemInfo { }

    /// <summary>
    /// Only the four members the app calls; the library's IGrid has many more, such as selection,
    /// sorting and editing methods.
    /// </summary>
    public interface IGrid
    {
        void Reload();
        void SetFieldFilterCriteria(string fieldName, CriteriaOperator? criteria);
        object? GetRowValue(int visibleIndex, string fieldName);
        object? GetDataItem(int visibleIndex);
    }

    public class DataGridHtmlRowDecorationEventArgs<T>(T dataItem)
    {
        public T DataItem { get; } = dataItem;
        public string? Style { get; set; }
    }

    public class ToolbarItemClickEventArgs(string? itemName) : EventArgs
    {
        public string? ItemName { get; } = itemName;
    }

    public class GridRowClickEventArgs(IGrid grid, int visibleIndex, bool ctrlKey) : EventArgs
    {
        public IGrid Grid { get; } = grid;
        public int VisibleIndex { get; } = visibleIndex;
        public bool CtrlKey { get; } = ctrlKey;
    }

    public class GridCustomizeElementEventArgs(IGrid grid, GridElementType elementType, int visibleIndex) : EventArgs
    {
        public IGrid Grid { get; } = grid;
        public GridElementType ElementType { get; } = elementType;
        public int VisibleIndex { get; } = visibleIndex;
        public string? CssClass { get; set; }
        public string? Style { get; set; }
    }

    public class GridEditModelSavingEventArgs(object editModel, bool isNew) : EventArgs
    {
        public object EditModel { get; } = editModel;
        public bool IsNew { get; } = isNew;
    }

    public class GridDataItemDeletingEventArgs(object dataItem) : EventArgs
    {
        public object DataItem { get; } = dataItem;
        public bool Reload { get; set; }
    }

    public class GridPersistentLayoutEventArgs : EventArgs
    {
        public GridPersistentLayout? Layout { get; set; }
    }

    /// <summary>What the grid restores: paging, search, sort ("Field" or "-Field" for descending) and hidden columns.</summary>
    public class GridPersistentLayout
    {
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public string? SearchText { get; set; }
        /// <summary>
        /// DevExpress keeps sort and visibility per column in a Columns collection; these string
        /// lists are this stub's own shape.
        /// </summary>
        public List<string> Sort { get; set; } = [];
        public List<string> HiddenColumns { get; set; } = [];
    }

    public class PopupClosingEventArgs : EventArgs { }
    public class PopupClosedEventArgs : EventArgs { }
    public class PopupShownEventArgs : EventArgs { }

    public class UploadFileInfo(string name, long size)
    {
        public string Name { get; } = name;
        public long Size { get; } = size;
    }

    public class FileUploadEventArgs(UploadFileInfo fileInfo) : EventArgs
    {
        public UploadFileInfo FileInfo { get; } = fileInfo;
    }

    public class FileUploadErrorEventArgs(string? statusText, string? responseText) : EventArgs
    {
        public UploadRequestInfo RequestInfo { get; } = new(statusText, responseText);
    }

    public class UploadRequestInfo(string? statusText, string? responseText)
    {
        public string? StatusText { get; } = statusText;
        public string? ResponseText { get; } = responseText;
    }

    public class GridDataColumnCellDisplayTemplateContext(object dataItem, object? value)
    {
        public object DataItem { get; } = dataItem;
        public object? Value { get; } = value;
    }

    public class GridSelectionColumnCellDisplayTemplateContext(object dataItem, int visibleIndex)
    {
        public object DataItem { get; } = dataItem;
        public int VisibleIndex { get; } = visibleIndex;
    }

    public class GridDataColumnFilterMenuTemplateContext(DxGrid grid, DxGridDataColumn column)
    {
        public DxGridDataColumn DataColumn => column;
        public CriteriaOperator? FilterCriteria
        {
            get => grid.GetFieldFilterCriteria(column.FieldName);
            set => grid.SetFieldFilterCriteria(column.FieldName, value);
        }
    }

    /// <summary>
    /// Empty here, while the library's context exposes the filter row value and criteria for the
    /// cell.
    /// </summary>
    public class GridDataColumnFilterRowCellTemplateContext { }

    public class GridDetailRowTemplateContext(object dataItem)
    {
        public object DataItem { get; } = dataItem;
    }

    public class GridEditFormTemplateContext(object editModel)
    {
        public object EditModel { get; } = editModel;
    }

    /// <summary>
    /// Empty here; the library's toolbar context gives the template the grid.
    /// </summary>
    public class GridToolbarTemplateContext { }
}
