using System.IO;
using System.Text;

namespace TelteTo.Tools
{
    /// <summary>
    /// Erweiterung der Standard StringWriter
    /// Klasse um ein XML mit einem XmlTextWriter zu schreiben, mit MIME-Type: text/xml
    ///
    /// </summary>
    public class Utf8StringWriter : StringWriter
    {
        #region Overrides of StringWriter

        /// <summary>
        /// Gets the
        ///     <see cref="T:System.Text.Encoding" /> in which the output is written.
        /// </summary>
        /// <returns>The Encoding in which the output is written.</returns>
        public override Encoding Encoding => Encoding.UTF8;

        #endregion
    }
}
