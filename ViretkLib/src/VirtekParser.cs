/*
 * Serializes a document tree to a UTF-8 XML file in a given folder, naming it after the input
 * file's base name. Any exception becomes an error message in the returned VtkResult instead of
 * propagating.
 */
using ViretkLib.Models;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace ViretkLib
{
    public class VirtekParser
    {
        /// <summary>
        /// Has no await, so all the work runs synchronously before the task is returned. For
        /// example, filename "job42.csv" and folder "out" produce "out/job42.xml".
        /// </summary>
        public async Task<VtkResult> OutputVtkLmc(VIRTEKBUILDINGMATERIALMARKUPLANGUAGEFILE root, string filename, string outputfolderpath)
        {
            var result = new VtkResult();
            try
            {
                var xmlfilename = Path.GetFileNameWithoutExtension(filename) + ".xml";
                if (!Directory.Exists(outputfolderpath))
                {
                    Directory.CreateDirectory(outputfolderpath);
                }                
                var outputfilepath = Path.Combine(outputfolderpath, xmlfilename);

                var serializer = new XmlSerializer(typeof(VIRTEKBUILDINGMATERIALMARKUPLANGUAGEFILE));
                // FileMode.Create overwrites an existing file of the same name.
                using (var fs = new FileStream(outputfilepath, FileMode.Create))
                using (var writer = new StreamWriter(fs, new System.Text.UTF8Encoding(true)))
                {
                    serializer.Serialize(writer, root);
                }
            }
            catch (Exception e)
            {
                result.Errors.Add($"Error.  {e.Message}");
            }

            return result;
        }
    }
}
