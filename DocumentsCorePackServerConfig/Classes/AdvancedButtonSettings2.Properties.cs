/*
 * Exposes the button's name, JsLibrary, JsFunction and UniqueId as plain read/write properties
 * over private fields; setters store any value, null included, with no checks.
 */
namespace DocumentsCorePackServerConfig.Classes
{
    public partial class AdvancedButtonSettings2
    {
        public string ButtonName { get { return _buttonName; } set { _buttonName = value; } }
        public string JsLibrary { get { return _jsLibrary; } set { _jsLibrary = value; } }
        public string JsFunction { get { return _jsFunction; } set { _jsFunction = value; } }
        public string UniqueId { get { return _uniqueId; } set { _uniqueId = value; } }
    }
}
