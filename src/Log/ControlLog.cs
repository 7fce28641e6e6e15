/*
 * Lists nine kinds of user-interface control, from main menu to slider.
 */
namespace WelmeTor.Log
{
    public enum ControlLog
    {
        MainMenu,
        ComboBox,
        Datagrid,
        ContextMenu,
        Expandar,
        Button,
        ConfigTab,
        TreeView,
        Slider
    }
}
