namespace DocumentsCorePackServerConfig.Classes
{
    using System;

    /// <summary>
    /// Button definition with a library and a function to call
    /// </summary>
    public partial class AdvancedButtonSettings2 : ICloneable
    {
        private string _buttonName;
        private string _jsFunction;
        private string _jsLibrary;
        private string _uniqueId;

        /// <summary>
        /// Constructor to create a button definition with a new unique ID
        /// </summary>
        /// <param name="buttonName">button name</param>
        /// <param name="jsLibrary">js library</param>
        /// <param name="jsFunction">js function</param>
        public AdvancedButtonSettings2(string buttonName, string jsLibrary, string jsFunction) : this(buttonName, jsLibrary, jsFunction, null)
        {
        }

        /// <summary>
        /// Constructor to create a button definition with the given unique ID, or a new one if none is given
        /// </summary>
        /// <param name="buttonName">button name</param>
        /// <param name="jsLibrary">js library</param>
        /// <param name="jsFunction">js function</param>
        /// <param name="uniqueId">unique Id of button</param>
        public AdvancedButtonSettings2(string buttonName, string jsLibrary, string jsFunction, string uniqueId)
        {
            this.ButtonName = buttonName;
            this.JsLibrary = jsLibrary;
            this.JsFunction = jsFunction;
            // A null or empty id gets a fresh GUID in "N" format, upper-cased: 32 hex digits with
            // no dashes.
            if (!string.IsNullOrEmpty(uniqueId))
                this.UniqueId = uniqueId;
            else
                this.UniqueId = Guid.NewGuid().ToString("N").ToUpper();
        }

        /// <summary>
        /// Clone
        /// </summary>
        public object Clone()
        {
            // The copy keeps the same UniqueId, so it stands for the same button. Use the
            // three-argument constructor to get a new id.
            return new AdvancedButtonSettings2(this.ButtonName, this.JsLibrary, this.JsFunction, this.UniqueId);
        }

        /// <summary>
        /// ToString
        /// </summary>
        public override string ToString()
        {
            // Display text such as "Print / printDoc". A null name or function shows as an empty
            // part.
            return this.ButtonName + " / " + this.JsFunction;
        }
    }
}
