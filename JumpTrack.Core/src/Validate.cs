/*
 * Checks the default sales order setting against a database function and confirms the attachment
 * folder can be listed, logging an error for each failed check.
 */
using System;

namespace JumpTrack.Core
{
    internal class Validate
    {
        public bool ValidateDefaults(string eaValue, string type)
        {
            Boolean success = true;

                // Both checks run even after the first fails, so every problem is logged in one
                // pass.
                if (this.EAValidate(eaValue) == 0)
                {
                    success = false;
                Log.Error("Validate Data", "Config.cs", "Configs.cs", "Invalid sales order configurations", 0);
                }

                if (!this.AttachValidate())
                {
                    success = false;
                    Log.Error("Validate Data", "Config.cs", "Configs.cs", "Unable to connect to file attachment directory", 0);
                }

            return success;
        }

        public int EAValidate(string value)
        {
            // Quotes are doubled and null becomes empty before embedding: a'b becomes 'a''b'. A
            // null result from a failed query converts to 0, which counts as invalid.
            return Convert.ToInt16(Database.GetValue("SELECT _jumpTrack.fn_ValidateConfig('JumpTrack','" + (value ?? "").Replace("'", "''") + "')"));
        }

        public bool AttachValidate()
        {
            EAAttachments attach = new EAAttachments();
            string filePath = attach.GetFilePath();
            bool success;

            if (System.IO.Directory.Exists(filePath))
            {
                try
                {
                    System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(filePath);
                    // Listing subfolders proves read access; any exception here yields false.
                    dirInfo.GetDirectories();
                    success = true;
                }
                catch
                {
                    success = false;
                }
            }
            else
            {
                return false;
            }

            return success;
        }

    }
}
