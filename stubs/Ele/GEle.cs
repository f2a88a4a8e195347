// Stand-in for the neighbouring document-store module (Telvovio.Ele.Server, Telvovio.Ele.Interface):
// stored files kept in the stand-in's table stub.ele_files, each with a stored-file id (IXB) and a
// content id (IXS_ULO).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telvovio.General;
using Telvovio.General.ApplicationServer;
using Telvovio.Ele.Interface;

namespace Telvovio.Ele.Interface
{
    public static class GELEConst
    {
        public enum GetIXBSetEnum { GetPartOfIXBSET }
    }

    public class GFileIXBRow
    {
        public GString IXB { get; set; }
        public GString IXS_ULO { get; set; }
        public GString FILE_NAME { get; set; }
    }

    public class GFileIXBTable
    {
        public List<GFileIXBRow> Rows { get; } = new List<GFileIXBRow>();
        public int Count { get { return Rows.Count; } }
    }

    public class GFileIXBDataset
    {
        public GFileIXBTable WFL_IXB { get; } = new GFileIXBTable();
    }
}

namespace Telvovio.Ele.Server
{
    public class GEle : GAppLogic
    {
        /// <summary>
        /// Stores the stream's bytes with their file name and description under the owner key and gives
        /// the new stored-file id in outIX and its content id in outLF. The store commits at once.
        /// </summary>
        public void UploadFile(Stream content, GString fileName, GString ixsFolder, GString description, GString ixsVersion, GString documentKind,
            GString ownerKey, GString ixsParent, GString note, bool downloadTest, ref GString outIX, ref GString outLF)
        {
            MemoryStream bytes = new MemoryStream();
            content.CopyTo(bytes);
            long id = (long)Sql.SelectValue("select nextval('stub.ele_seq')");
            outIX = new GString("IXB" + id.ToString("D9"));
            outLF = new GString("ULO" + id.ToString("D9"));
            Sql.SelectValue("insert into stub.ele_files (ixb, ixs_ulo, owner_key, file_name, description, content) values (?, ?, ?, ?, ?, ?) returning ixb",
                outIX, outLF, ownerKey, fileName, description, bytes.ToArray());
            Commit();
            CondDbDisconnect();
        }

        /// <summary>The stored file's row and, in fileName, its file name; null when there is no such file.</summary>
        public GFileIXBDataset GetFile(GString ixb, GInt32 version, GELEConst.GetIXBSetEnum part, ref string fileName)
        {
            GFileIXBDataset dataset = Find("ixb", ixb);
            if (dataset.WFL_IXB.Count == 0)
                return null;
            fileName = (string)dataset.WFL_IXB.Rows[0].FILE_NAME;
            return dataset;
        }

        /// <summary>The files stored under the given file as their owner.</summary>
        public GFileIXBDataset GetChildFilesOfIxb(GString ixb)
        {
            return Find("owner_key", ixb);
        }

        public Stream DownloadIxsUlo(GString ixsUlo)
        {
            byte[] content = Sql.SelectBlob("select content from stub.ele_files where ixs_ulo = ?", ixsUlo);
            CondDbDisconnect();
            return new MemoryStream(content ?? new byte[0]);
        }

        private GFileIXBDataset Find(string column, GString value)
        {
            GFileIXBDataset dataset = new GFileIXBDataset();
            dataset.WFL_IXB.Rows.AddRange(new GSelectBuilder<GFileIXBRow>().Add("ixb", null, null, false, null).Add("ixs_ulo", null, null, false, null)
                .Add("file_name", null, null, false, null).From("stub.ele_files", null, null)
                .Where(new GWhere(column, OperatorEnum.eq, value)).Execute<GFileIXBRow>(Database));
            CondDbDisconnect();
            return dataset;
        }
    }
}
