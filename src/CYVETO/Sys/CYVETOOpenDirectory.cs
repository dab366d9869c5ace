using System.Windows.Forms;

namespace CYVETO.Sys
{
    /// <summary>
    /// Výběr adresáře.
    /// </summary>
    public class CYVETOOpenDirectory
    {
        /// <summary>
        /// Zobrazí dialog pro výběr adresáře a vrátí vybraný adresář, nebo null, pokud byl dialog zrušen.
        /// </summary>
        public string DirectoryName
        {
            get
            {
                using (var dialog = new FolderBrowserDialog())
                {
                    return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : null;
                }
            }
        }
    }
}
