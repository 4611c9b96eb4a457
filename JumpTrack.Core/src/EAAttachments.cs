/*
 * Finds the folder where stored files live, registers a file already placed there as an attachment
 * through a stored procedure, then renames the file to include the database ID it received.
 * Callers pass the folder from GetFilePath back as filePath to CreateFileAttachment, which expects
 * the file to exist there under fileName plus fileType.
 */
using System;
using System.Data;
using System.IO;
using System.Data.SqlClient;

namespace JumpTrack.Core
{
    public class EAAttachments
    {

        public string GetFilePath()
        {
            string sql = "SELECT value FROM CoRegValues Where Name = 'DBFilesLocationPath'";
            string filePath = string.Empty;

            DataSet ds = Database.GetDataSet(sql);
            // If several rows match, the last one wins; with none, filePath stays empty and
            // becomes a lone backslash. D:\Files becomes D:\Files\.
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                filePath = Convert.ToString(row["value"]);
            }

            if (!filePath.EndsWith("\\"))
            {
                filePath += "\\";
            }
            return filePath;
        }


        public bool CreateFileAttachment(string mimeType, string fileName, string fileType, string description, string linkTypeName, string linkID, string filePath, long fileSize, string eaUserID)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandTimeout = 120;
            Database.ProcCommand.AddParam("@FilePath", filePath, ParameterDirection.Input, 255, cmd);
            // Name and extension are joined directly, so fileType carries its own leading dot.
            Database.ProcCommand.AddParam("@FileName", fileName + fileType, ParameterDirection.Input, 255, cmd);
            Database.ProcCommand.AddParam("@Description", description, ParameterDirection.Input, 255, cmd);
            Database.ProcCommand.AddParam("@MimeType", mimeType, ParameterDirection.Input, 255, cmd);
            Database.ProcCommand.AddParam("@LinkTypeName", linkTypeName, ParameterDirection.Input, 255, cmd);
            Database.ProcCommand.AddParam("@DeliveryID", linkID, ParameterDirection.Input, 255, cmd);
            Database.ProcCommand.AddParam("@EAUserID", eaUserID, ParameterDirection.Input, 255, cmd);
            Database.ProcCommand.AddParam("@FileSize", Convert.ToString(fileSize), ParameterDirection.Input, 50, cmd);
            DataTable _dsResp = Database.GetProcDataSet("_JumpTrack.InsertAttachment", cmd);
            int dbID = 0;
            foreach (DataRow row in _dsResp.Rows)
            {
                // Only the last returned row counts.
                dbID = Convert.ToInt32(row["DBFileID"]);
            }
            if (dbID > 0)
            {
                string oldName = filePath + fileName + fileType;
                // For fileName "pod", fileType ".pdf" and ID 42 the file moves from pod.pdf to
                // pod_42_0.pdf; with no ID above zero it keeps its name.
                string newName = filePath + fileName + "_" + Convert.ToString(dbID) + "_0" + fileType;
                File.Move(oldName, newName);
            }
            // Returns true whether or not a row came back; a failed procedure call yields an empty
            // table and skips the rename.
            return true;
        }
    }
}
