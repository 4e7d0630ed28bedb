/*
 * Carries the export name, fixed at construction, and a description that defaults to an empty
 * string when only a name is given.
 */
namespace Telerik.Cms.Tools.WebControls
{
    internal class ExporterSettings : IExportSettings
    {
        private string name;
        private string description;


        public ExporterSettings(string name)
            : this(name, string.Empty)
        { 
        }


        public ExporterSettings(string name, string description)
        {
            this.name = name;
            this.description = description;
        }


        #region IExportSettings Members

        public string Name
        {
            get { return this.name; }
        }


        public string Description
        {
            get
            {
                return this.description;
            }
            // Settable so the panel can fill in the description after construction from its
            // optional text box.
            set
            {
                this.description = value;
            }
        }

        #endregion
    }
}
