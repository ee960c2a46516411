/*
 * Callback type that receives one CheckBoxUIBehaviour and returns nothing.
 */
namespace PriviNex.UI
{
    public delegate void CheckBoxDelegate(CheckBoxUIBehaviour checkBox); 
}
