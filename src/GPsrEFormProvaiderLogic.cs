/*
 * Finds the database row for a UPVS electronic form, either by ixs_fsk or by pospID and version,
 * and can create the row and fill in its template files when they are missing. For missing files,
 * the code downloads the form package from UPVS, finds each file in the package's XML manifest,
 * uploads it to ELE and writes the returned ixb into the row property marked with the matching
 * IGEformFileTypeAttribute. Files that are not in the package get UpvsEmpty instead, so they are
 * not requested again. The calls made through the public wrappers with newTransaction set to true
 * each run in their own transaction. Row creation, each upload and the final row update therefore
 * commit separately. Reading goes the other way: GetEformFileFromEle finds the ixb in the row and
 * downloads the bytes from ELE.
 */
using System;
using Telvovio.General;
using Telvovio.Psr.Interface;
using Telvovio.General.ApplicationServer;
using Telvovio.General.ApplicationInterface;
using Telvovio.Adm.Interface;
using Telvovio.Psr.Interface.UPVSRefEFormService;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Text;
using System.IO;
using Telvovio.Ele.Server;
using Telvovio.Ele.Interface;
using System.Linq;
using static Telvovio.Ele.Interface.GELEConst;
using Telvovio.Security.Service;

namespace Telvovio.Psr.Server
{
	/// <summary>
	/// Třída obsluhující komunikaci s UPVS elektronickými formuláři.
	/// </summary>
	public partial class GPsrEFormProvaider
	{
		#region FormRow
		/// <summary>
		/// A non-empty ixs_fsk takes precedence, and in that case all posp fields are ignored.
		/// Otherwise the posp values come from Xmlns and are replaced by PospID and PospVersion
		/// only when both are given. A non-empty Xmlns that cannot be parsed throws before the
		/// explicit values are considered.
		/// </summary>
		public GServiceReadResponse<GWflsfskDto> GetFormRow(GServiceReadRequest<GetFormRowRequestDto> islReq)
		{
			Loguj("GetFormRow - Start");
			GetFormRowRequestDto req = islReq.Data;
			GWflsfskDto row = null;
			GString pospID = GString.Null;
			GString pospVersion = GString.Null;
			if (req.ixs_fsk == null || req.ixs_fsk.IsNullOrEmpty)
			{//Nemáme zadaný konkrétní eForm, procházíme hledačku pod

				Loguj("GetFormRow - ixs_fsk je prázdné proto zkusím dohledat prodle pospID");
				//Aktuálně je tam pouze xmns, ale do budoucna je to řešení kde se mohou přidávat konkrétní jednotlivá pole z xmns
				if (req.Xmlns != null && !req.Xmlns.IsNullOrEmpty)
				{
					ParseXmlnsPosp(req.Xmlns, out pospID, out pospVersion);
				}

				// Both explicit values must be present for the override to apply, so a lone PospID
				// keeps whatever Xmlns produced.
				if (req.PospID != null && !req.PospID.IsNullOrEmpty && req.PospVersion != null && !req.PospVersion.IsNullOrEmpty)
				{
					pospID = req.PospID;
					pospVersion = req.PospVersion;
				}

				// Reached when neither Xmlns nor the explicit fields supplied an ID.
				if (pospID.IsNullOrEmpty)
				{
					throw new GArgumentNullException(31955039);
				}
				row = StartSearchEformRow(pospID, pospVersion, req.StahovatPokudNeni);
			}
			else
			{
				// This path does no download unless both flags checked below are set.
				row = GetFormRowFromDb(req.ixs_fsk, true);
			}

			// A row not found by ixs_fsk is returned as null, as without the download check.
			if (row != null && req.StahovatPokudNeni && islReq.Data.KontrolaZdaJsouStazeneVsechnySoubory)
			{
				// On this path only a missing or zero typ_zarazeni triggers the download, while
				// StartSearchEformRow downloads for any value other than 10.
				if (row.typ_zarazeni == null || row.typ_zarazeni.IsNull || row.typ_zarazeni == 0)
				{
					// The returned object is the same row instance, with any uploaded ixbs written
					// into it.
					row = CheckAndDownloadFilesForFormFromUPVS(row);
				}
			}
			return row;
		}


		[GTransactionException(31955020, 31954013, typeof(GException))]
		private GWflsfskDto Trans_GetFormRowFromDb(GString pospID, GString pospVersion)
		{
			Loguj($@"Trans_GetFormRowFromDb - start");
			GWflsfskDto form = null;
			GWhereBuilder where = new GWhereBuilder();
			where.Add("eform_id", OperatorEnum.EQUAL, pospID);
			where.Add("eformversion", OperatorEnum.EQUAL, pospVersion);
			// When several rows match, the first one returned by DbSelect is used; when none
			// match, the result is null.
			List<GWflsfskDto> foundLines = Sql.DbSelect<GWflsfskDto>(where);
			if (foundLines.Count > 0)
			{
				form = foundLines[0];
			}
			return form;
		}


		[GTransactionException(31955042, 31954013, typeof(GException))]
		private GWflsfskDto Trans_GetFormRowFromDb(GString ixs_fsk)
		{
			Loguj($@"Trans_GetFormRowFromDb - start ixs_fsk:{ixs_fsk}");
			GWflsfskDto form = null;
			GWhereBuilder where = new GWhereBuilder();
			where.Add("ixs_fsk", OperatorEnum.EQUAL, ixs_fsk);
			List<GWflsfskDto> foundLines = Sql.DbSelect<GWflsfskDto>(where);
			if (foundLines.Count > 0)
			{
				form = foundLines[0];
			}
			return form;
		}

		private GWflsfskDto StartSearchEformRow(GString pospID, GString pospVersion, bool stahovatPokudNeni)
		{
			Loguj($@"StartSearchEformRow -  start");
			if (pospID != null && !pospID.IsNullOrEmpty)
			{
				Loguj("StartSearchEformRow -  pospID " + pospID);
			}
			if (pospVersion != null && !pospVersion.IsNullOrEmpty)
			{
				Loguj("StartSearchEformRow -  pospVersion " + pospVersion);
			}

			// Each lookup here opens and closes its own transaction, so the reads after the create
			// and the download see their committed results.
			GWflsfskDto form = GetFormRowFromDb(pospID, pospVersion, true);

			if (stahovatPokudNeni)
			{
				if (form == null)
				{
					Loguj($@"StartSearchEformRow -  Form nebyl nalezen, vytvořím v db a zkusím dotáhnout");
					// The ixs_fsk this returns is not used; instead the row is read again by
					// pospID and version.
					CreateFormRowinDb(pospID, pospVersion, true);
					form = GetFormRowFromDb(pospID, pospVersion, true);
				}

				// After the download the row is read again from the database, so the caller gets
				// the stored state rather than the instance changed in memory.
				if (form.typ_zarazeni == null || form.typ_zarazeni != 10)
				{
					CheckAndDownloadFilesForFormFromUPVS(form);
					form = GetFormRowFromDb(pospID, pospVersion, true);
				}

			}
			return form;
		}

		[GTransactionException(31955032, 31954013, typeof(GException))]
		private GString Trans_Commit_CreateFormRowinDb(GString pospID, GString pospVersion)
		{
			// Both identifiers are required, because the row is created from exactly this pair.
			if (pospID == null || pospID.IsNullOrEmpty)
			{
				throw new GArgumentNullException(31955036);
			}
			if (pospVersion == null || pospVersion.IsNullOrEmpty)
			{
				throw new GArgumentNullException(31955037);
			}
			Loguj($@"Trans_Commit_CreateFormRowinDb - pospID:{pospID} -pospVersion:{pospVersion}");
			// Runs gspg_get_fsk_01 against Database with the session's LogPorCislo and the two
			// identifiers, and returns its v_ixs_fsk output.
			gspg_get_fsk_01 gspg_Get_Fsk = new gspg_get_fsk_01(Database);
			gspg_Get_Fsk.SetInParams(ServerContext.GetSessionInfo().LogPorCislo, 0, GString.Null, GString.Null, pospID, pospVersion, 0);
			gspg_Get_Fsk.Execute();
			return gspg_Get_Fsk.v_ixs_fsk;

		}

		#endregion


		#region Kontrola jestli jsou soubory v gynisu
		/// <summary>
		/// UPVS is contacted only when at least one file property is still empty. The metaToPrint
		/// package is used, its files are uploaded, and the row is then saved in its own
		/// transaction.
		/// </summary>
		public GWflsfskDto CheckAndDownloadFilesForFormFromUPVS(GWflsfskDto form)
		{

			if (form == null)
			{
				throw new GArgumentNullException(31955027);
			}

			Loguj($@"CheckAndDownloadFilesForFormFromUPVS - start");
			List<GEformTemplaFileteUPVSEnum> PoleKeStazeni = NajdiKtereFileTemplateNejsouStazene(form);
			if (PoleKeStazeni.Count > 0)
			{
				Loguj($@"CheckAndDownloadFilesForFormFromUPVS - stahovani");
				GetEFormPackageRes resFromUPVS = GetFormPackageFromUpvs(form.eform_id, form.eformversion, EFormPackageType.metaToPrint);
				Loguj($@"CheckAndDownloadFilesForFormFromUPVS - Request se vrátil");
				EFormPackageUploadToELEAndSaveToDto(form, PoleKeStazeni, resFromUPVS);
				UpdateDbFromDto(form, true);
			}
			return form;
		}

		private List<GEformTemplaFileteUPVSEnum> NajdiKtereFileTemplateNejsouStazene(GWflsfskDto form)
		{
			Loguj($@"NajdiKtereFileTemplateNejsouStazene - start");
			List<GEformTemplaFileteUPVSEnum> pole = new List<GEformTemplaFileteUPVSEnum>();
			// Only properties with exactly one IGEformFileTypeAttribute count. A property holding
			// UpvsEmpty is not empty, so files already marked as absent are not requested again.
			foreach (var item in GDtoAccessor.Get(form.GetType()))
			{
				object[] atributy = item.GetCustomAttributes(typeof(IGEformFileTypeAttribute), false);
				if (atributy != null && atributy.Length == 1)
				{
					//Pokud se jedná o správný atribut
					if (item.GetValue(form) == null || ((GString)item.GetValue(form)).IsNullOrEmpty)
					{
						//Pokud soubor v dto není uložen
						IGEformFileTypeAttribute myAtt = atributy[0] as IGEformFileTypeAttribute;
						pole.Add(myAtt.EformTemplaFile);
					}
				}
			}
			return pole;
		}

		/// <summary>
		/// Metoda pro stažení šablony eformuláře z UPVS.
		/// </summary>
		/// <param name="pospID">Identifikátor eformuláře/posp.</param>
		/// <param name="pospVersion">Verze eformuláře/posp.</param>
		/// <returns></returns>
		public GetFormTemplateRes GetFormTemplateFromUpvs(GString pospID, GString pospVersion)
		{
			// Sends a GetFormTemplate request through GPsrEForm.CallService and returns its
			// response cast to GetFormTemplateRes.
			Loguj($@"GetFormTemplateFromUpvs - start");
			GPsrEForm eform = new GPsrEForm();

			if (pospID != null && !pospID.IsNullOrEmpty)
			{
				Loguj("GetFormTemplateFromUpvs -  pospID " + pospID);
			}
			if (pospVersion != null && !pospVersion.IsNullOrEmpty)
			{
				Loguj("GetFormTemplateFromUpvs -  pospVersion " + pospVersion);
			}

			// Nastavíme požadavek
			GetFormTemplateReq req = new GetFormTemplateReq();

			// The version string is converted by FillEformVersion, so "1.1" becomes Major 1 and
			// Minor 1.
			req.FormTemplate = new FormTemplateID
			{
				Identifier = pospID,
				Version = FillEformVersion(pospVersion)
			};
			GServiceActionRequest<GPsrRequestDto<GPsrEFormCallServiceDto>> serviceReq = new GServiceActionRequest<GPsrRequestDto<GPsrEFormCallServiceDto>>(new GPsrRequestDto<GPsrEFormCallServiceDto>
			{
				UPsrRequest = new GPsrEFormCallServiceDto
				{
					ServiceClass = ServiceClassEnum.GetFormTemplate,
					EFormRequest = req
				}
			});
			GetFormTemplateRes resFromUpvs = (GetFormTemplateRes)eform.CallService(serviceReq).Result.Data.UPsrResponse;
			GetFormPackageFromUpvs(pospID, pospVersion, EFormPackageType.metaToPrint);

			return resFromUpvs;
		}


		/// <summary>
		/// Metoda pro stažení metadat eformuláře z UPVS.
		/// </summary>
		/// <param name="pospID">Identifikátor eformuláře/posp.</param>
		/// <param name="pospVersion">Verze eformuláře/posp.</param>
		/// <param name="eFormPackageType">Tpye balíčku který se chce stáhnout</param>
		/// <returns></returns>
		public GetEFormPackageRes GetFormPackageFromUpvs(GString pospID, GString pospVersion, EFormPackageType eFormPackageType)
		{
			// Builds the same FormTemplateID as the template request, but asks for the package
			// type the caller chooses.
			GPsrEForm eform = new GPsrEForm();
			Loguj($@"GetFormPackageFromUpvs - start");
			if (pospID != null && !pospID.IsNullOrEmpty)
			{
				Loguj("GetFormTemplateFromUpvs -  pospID " + pospID);
			}
			if (pospVersion != null && !pospVersion.IsNullOrEmpty)
			{
				Loguj("GetFormTemplateFromUpvs -  pospVersion " + pospVersion);
			}

			// Nastavíme požadavek
			GetEFormPackageReq req = new GetEFormPackageReq();
			req.FormTemplate = new FormTemplateID
			{
				Identifier = pospID,
				Version = FillEformVersion(pospVersion)
			};
			req.PackageType = eFormPackageType;
			GServiceActionRequest<GPsrRequestDto<GPsrEFormCallServiceDto>> serviceReq = new GServiceActionRequest<GPsrRequestDto<GPsrEFormCallServiceDto>>(new GPsrRequestDto<GPsrEFormCallServiceDto>
			{
				UPsrRequest = new GPsrEFormCallServiceDto
				{
					ServiceClass = ServiceClassEnum.GetEFormPackage,
					EFormRequest = req
				}
			});
			// The cast throws InvalidCastException if the service returns a response of another
			// type.
			GetEFormPackageRes resFromUpvs = (GetEFormPackageRes)eform.CallService(serviceReq).Result.Data.UPsrResponse;

			return resFromUpvs;
		}

		/// <summary>
		/// Matches each requested file to a RelatedDocument by its MetaData.Type. It tries the enum
		/// name first, then the name with its last underscore changed to a hyphen, then that name
		/// with CLS_F_ shortened to CLS_. For example, CLS_F_XSLT_RO is tried as CLS_F_XSLT_RO,
		/// then CLS_F_XSLT-RO, then CLS_XSLT-RO.
		/// </summary>
		private void FormTemplateUploadToELEAndSaveToDto(GWflsfskDto form, List<GEformTemplaFileteUPVSEnum> VycetKeStazeni, GetFormTemplateRes resFromUPVS)
		{
			if (form.nazev == null || form.nazev.IsNullOrEmpty)
			{
				form.nazev = resFromUPVS.EFormTemplate.MetaData.Description;
			}

			foreach (GEformTemplaFileteUPVSEnum item in VycetKeStazeni)
			{
				string name = Enum.GetName(typeof(GEformTemplaFileteUPVSEnum), item);
				//Protože se může jednat o screen, print nebo view, tak se musíme zeptat zda je v tom souboru API obsažen správný typ
				RelatedDocument file = resFromUPVS.EFormTemplate.RelatedDocuments.FirstOrDefault(element => element.MetaData.Type == name);
				if (file == null)
				{
					//Pokud se jedná o soubory s vnořeným rozdělovníkem, tak mají API název s pomlčkou
					int pomlcka = name.LastIndexOf('_');
					// A name with no underscore, or with one only at position 0, gets no fallback
					// tries.
					if (pomlcka > 0)
					{
						name = name.Remove(pomlcka, 1);
						name = name.Insert(pomlcka, "-");
						file = resFromUPVS.EFormTemplate.RelatedDocuments.FirstOrDefault(element => element.MetaData.Type == name);
						if (file == null)
						{
							name = name.Replace("CLS_F_", "CLS_");
							file = resFromUPVS.EFormTemplate.RelatedDocuments.FirstOrDefault(element => element.MetaData.Type == name);
						}
					}
				}

				if (file != null)
				{
					// An upload that returns no ixb leaves the property empty, so the next check
					// tries that file again.
					GString ixb = CallELE(file.Data, file.MetaData.Identifier, file.MetaData.Description, true, form.ixs_fsk, true);
					if (ixb != null && !ixb.IsNullOrEmpty)//Pokud se soubor ulož, tak mu naplníme místo v databázi ixbem souboru na eleku
					{
						FillDtowithIxb(form, item, ixb);
					}
				}
				else
				{
					//Nastavíme tento soubor jako neexistující na UPVS souboru a nebudeme ho již dále kontrolovat.
					FillDtowithIxb(form, item, UpvsEmpty);
				}
			}
		}

		/// <summary>
		/// Metoda pro načtení elektronického formuláře z UPVS Repozitáře.
		/// </summary>
		/// <param name="form">Řádek z DB</param>
		/// <param name="VycetKeStazeni">Vyčet souborů, které by se měly stáhnout z balíčku... v případě, že se v balíčku nenašly, tak se označí v db jako neexistující a znovu se nehledají</param>
		private void EFormPackageUploadToELEAndSaveToDto(GWflsfskDto form, List<GEformTemplaFileteUPVSEnum> VycetKeStazeni, GetEFormPackageRes resFromUPVS)
		{
			Loguj($@"EFormPackageUploadToELEAndSaveToDto - start");

			byte[] dataCorrected = GPsrUtilsStatic.RemoveFirstBadCharFromBytes(resFromUPVS.FormPackage.Data);

			using (TextReader reader = new StringReader(Encoding.UTF8.GetString(dataCorrected)))
			{
				// The whole package is one XML document that holds a manifest, metadata and the
				// embedded files. Every later lookup is an XPath query that uses the prefixes
				// registered by PripravNamespaceMenager.
				XDocument _xdoc = XDocument.Load(reader);
				XmlNamespaceManager _namespaceResolver = GPsrEFormXmlUtils.PripravNamespaceMenager(_xdoc);
				string path = GPsrEFormXmlUtils.UpdateNamespaces("meta:metadata");
				XElement XMLNodeForMetaData = _xdoc.Root.XPathSelectElement(path, _namespaceResolver);

				//Podle vyčtu souborů z RC jsou metadata p slech jako první soubor a již obsahují titulek
				if (form.nazev == null || form.nazev.IsNullOrEmpty)
				{
					// The title is applied only when the row has no name yet, so an existing name
					// is never overwritten.
					XElement dc = XMLNodeForMetaData.XPathSelectElement("dc:title", _namespaceResolver);
					if (dc != null)
					{
						form.nazev = dc.Value;
					}
				}

				foreach (GEformTemplaFileteUPVSEnum item in VycetKeStazeni)
				{
					string keyRow = Enum.GetName(typeof(GEformTemplaFileteUPVSEnum), item);
					// The enum name is mapped to a manifest key, for example CLS_F_XSL_FO becomes
					// "print".
					GString klicNovy = PrekladFormRowKlicuNaNove(keyRow); //Převod ze staré verze na novou verzi.
					Loguj($@"EFormPackageUploadToELEAndSaveToDto - hledaný klič je: {klicNovy}");
					XElement manifestFileEntry = NajdiFileEntryVXDoc(_xdoc, _namespaceResolver, klicNovy);
					if (manifestFileEntry != null)
					{
						Loguj($@"EFormPackageUploadToELEAndSaveToDto - manifestFileEntry je: " + manifestFileEntry.ToString());
						XElement soubor = VratXmlSouboru(_xdoc, _namespaceResolver, manifestFileEntry);
						byte[] DataVesouboru = null;
						string fileName = null;
						Loguj($@"EFormPackageUploadToELEAndSaveToDto - VratXmlSouboru final");
						// Any extraction error throws here and stops the loop. Files uploaded
						// earlier in the loop stay in ELE, but UpdateDbFromDto in the caller is
						// not reached, so their ixbs are not saved to the row.
						VytahniDataAInformaceZElementu(manifestFileEntry, soubor, klicNovy, _xdoc, _namespaceResolver, out fileName, out DataVesouboru);
						if (DataVesouboru != null)
						{
							// Entries without a description attribute get a fixed text.
							XAttribute descriptionAtributes = manifestFileEntry.Attribute("description");
							string description = descriptionAtributes != null
								? descriptionAtributes.Value
								: "Součast definice SK formuláře";//Zatím nefunguje kvůli Posp souborům, které nemají description
							Loguj($@"EFormPackageUploadToELEAndSaveToDto - CallELE ");
							GString ixb = CallELE(DataVesouboru, new GString(fileName), new GString(description), true, form.ixs_fsk, true);
							if (ixb != null && !ixb.IsNullOrEmpty)//Pokud se soubor ulož, tak mu naplníme místo v databázi ixbem souboru na eleku
							{
								FillDtowithIxb(form, item, ixb);
							}
						}
					}
					else
					{
						//Nastavíme tento soubor jako neexistující na UPVS souboru a nebudeme ho již dále kontrolovat.
						FillDtowithIxb(form, item, UpvsEmpty);
					}
				}
			}
		}

		private XElement NajdiFileEntryVXDoc(XDocument xdoc, XmlNamespaceManager _namespaceResolver, string klic)
		{
			string path = GPsrEFormXmlUtils.UpdateNamespaces("manifest:manifest");
			XElement manifest = xdoc.Root.XPathSelectElement(path, _namespaceResolver);
			// The first try matches on media-destination.
			string path2 = "manifest:file-entry[@media-destination='" + klic + "']";
			XElement manifestFileEntry = manifest.XPathSelectElement(path2, _namespaceResolver);
			if (manifestFileEntry == null)
			{
				//Protože na základě analýzy souborů je atribute meadia-destination vždy prázdné
				//nalezení podle full-path.
				string path3 = null;
				// The fallback by full-path is defined only for these four keys. For any other key
				// path3 stays null, and the string concatenation then searches for an entry whose
				// full-path is empty.
				switch (klic)
				{
					case "data":
						path3 = "//data:data";
						break;
					case "schema":
						path3 = "//xs:schema";
						break;
					case "metadata":
						path3 = "//meta:metadata";
						break;
					case "posp":
						path3 = "//attachment:attachments";
						break;
				}

				string path4 = "manifest:file-entry[@full-path='" + path3 + "']";
				manifestFileEntry = manifest.XPathSelectElement(path4, _namespaceResolver);
			}
			return manifestFileEntry;
		}

		private XElement VratXmlSouboru(XDocument xdoc, XmlNamespaceManager _namespaceResolver, XElement FileEntry)
		{
			// The entry's full-path value is itself an XPath, evaluated from the root, for example
			// "//xs:schema".
			string path = FileEntry.Attribute("full-path").Value;
			XElement soubor = xdoc.Root.XPathSelectElement(path, _namespaceResolver);
			return soubor;
		}

		private XElement VratXmlSouboruZCesty(XDocument xdoc, XmlNamespaceManager _namespaceResolver, string fullPath)
		{
			XElement soubor = xdoc.Root.XPathSelectElement(fullPath, _namespaceResolver);
			return soubor;
		}

		/// <summary>
		/// Exceptions from every branch are wrapped as GException 31955066. This includes the
		/// 31955067 thrown for a missing posp file, because that throw sits inside the try.
		/// </summary>
		private void VytahniDataAInformaceZElementu(XElement FileEntry, XElement FileNode, string klic, XDocument xdoc, XmlNamespaceManager _namespaceResolver, out string name, out byte[] data)
		{
			data = null;
			name = null;
			try
			{
				string mediaType = FileEntry.Attribute("media-type").Value;
				Loguj($@"VytahniDataAInformaceZElementu - mediaType: {mediaType} ");
				Loguj($@"VytahniDataAInformaceZElementu - klic: {klic} ");

				switch (klic)
				{
					case "data":
						// For data, only the first child of the data element is taken, which is
						// the embedded document, and it is prefixed with the package's XML
						// declaration.
						data = GetBytesFromXmlStrWithCoding(FileNode.FirstNode);
						name = "data.xml";
						break;
					case "schema":
						data = GetBytesFromXmlStrWithCoding(FileNode);
						name = "schema.xsd";
						break;
					case "metadata":
						data = GetBytesFromXmlStrWithCoding(FileNode);
						name = "meta.xml";
						break;
					case "posp":
						// The posp attachment is searched for in this order: an entry described as
						// posp, an entry with filename posp.xml and then that entry's full-path,
						// and finally the fixed path to the file element with id posp.xml. Its
						// text is Base64-decoded.
						string path3 = "attachment:entry[@description='posp']";
						XElement sublevel = FileNode.XPathSelectElement(path3, _namespaceResolver);
						if (sublevel == null) { 
							Loguj($@"VytahniDataAInformaceZElementu - Posp: 0 ");
							//musíme zkusit další možnosti
							string path4 = "attachment:entry[@filename='posp.xml']";
							sublevel = FileNode.XPathSelectElement(path4, _namespaceResolver);
						}
						XElement sublevel2 = null;
						Loguj($@"VytahniDataAInformaceZElementu - Posp: 1 ");
						//Protože na základě analýzy souborů je atribute eid vždy prázdné
						if (sublevel != null)
						{
							Loguj($@"VytahniDataAInformaceZElementu - Posp: 2 ");
							sublevel2 = VratXmlSouboru(xdoc, _namespaceResolver, sublevel);
						} 
						else
						{
							Loguj($@"VytahniDataAInformaceZElementu - Posp: 3 ");
							sublevel2 = VratXmlSouboruZCesty(xdoc, _namespaceResolver, "//attachmentfile:file[@id='posp.xml']");
						}
						if(sublevel2 == null)
						{
							Loguj($@"VytahniDataAInformaceZElementu - Posp: 4 ");
							throw new GException(31955067, 31954051);
						}
						string POSPxml = sublevel2.Value;
						data = Convert.FromBase64String(POSPxml);
						name = "posp.xml";
						break;
					default:
						// Any other key is decoded from Base64 when its media-type contains
						// "application"; otherwise it is serialized as XML. The file name comes
						// from the element's id attribute.
						if (mediaType.Contains("application"))
						{
							string fileBase64 = FileNode.Value;
							data = Convert.FromBase64String(fileBase64);
						}
						else
						{
							data = GetBytesFromXmlStrWithCoding(FileNode.FirstNode);
						}
						name = FileNode.Attribute("id").Value;
						break;
				}
			}
			catch (Exception ex)
			{
				throw new GException(31955066, 31954050, ex);
			}
		}

		private byte[] GetBytesFromXmlStrWithCoding(XNode node)
		{
			// Each XML file written to ELE gets the package's own XML declaration in front of the
			// serialized node, and the result is encoded as UTF-8.
			string xmlstr = node.Document.Declaration.ToString() + node.ToString();
			return Encoding.UTF8.GetBytes(xmlstr);
		}

		[GTransactionException(31955033, 31954013, typeof(GException))]
		private void Trans_Commit_UpdateDbFromDto(GWflsfskDto form)
		{
			Loguj($@"Trans_Commit_UpdateDbFromDto - start");
			// The update needs ixs_fsk to identify the row; without it, 31955029 is thrown and
			// nothing is written.
			if (form.ixs_fsk != null && !form.ixs_fsk.IsNullOrEmpty)
			{
				Sql.DbUpdate(31955054, form, null, null);
			}
			else
			{
				throw new GArgumentNullException(31955029, 31954021);
			}

		}

		[GTransactionException(31955034, 31954013, typeof(GException))]
		private byte[] Trans_DownloadFromEle(GString ixb)
		{
			Loguj($@"Trans_DownloadFromEle - start |  ixb:{ixb}");
			byte[] bytes = null;
			GEle gEle = new GEle();
			//Pokud chceme nejdřív aktualizovat info o ixbu na db, tak je tahle metoda povinná
			gEle.GetChildFilesOfIxb(ixb);
			string retFileName = "";
			GFileIXBDataset ixbInfo = gEle.GetFile(ixb, GInt32.Null, GetIXBSetEnum.GetPartOfIXBSET, ref retFileName);
			if (ixbInfo != null && ixbInfo.WFL_IXB != null && ixbInfo.WFL_IXB.Count > 0)
			{
				// Only the first WFL_IXB row is used. When there is no row, or the stream is
				// empty, the result is null, and GetEformFileFromEle turns that null into an
				// exception.
				GString ixs_ulo = ixbInfo.WFL_IXB.Rows[0].IXS_ULO;
				using (Stream stream = gEle.DownloadIxsUlo(ixs_ulo))
				{
					if (stream.Length > 0)
					{
						bytes = new byte[stream.Length];
						stream.Read(bytes, 0, (int)stream.Length);
					}
				}
			}
			return bytes;
		}


		/// <summary>
		/// Converts the old column enum names into the manifest keys that NajdiFileEntryVXDoc
		/// searches for. Names not listed here are returned unchanged.
		/// </summary>
		public GString PrekladFormRowKlicuNaNove(GString stary)
		{
			GString nove = stary;
			switch ((string)stary)
			{
				case "CLS_F_XSLT_DEFAULT":
					nove = "screen";
					break;
				case "CLS_F_XSLT_RO":
					nove = "x-xslt-ro";
					break;
				case "CLS_F_XML_EDOC":
					nove = "data";
					break;
				case "CLS_F_XSL_FO":
					nove = "print";
					break;
				case "CLS_F_XSLT_HTML":
					nove = "view";
					break;
				case "CLS_F_XML_NAT":
					nove = "x-xml-nat";
					break;
				case "CLS_F_XSD_NAT":
					nove = "x-xsd-nat";
					break;
				case "CLS_F_XML_DCT":
					nove = "x-xml-dct";
					break;
				case "CLS_F_XML_MTD":
					nove = "x-xml-mtd";
					break;
				case "CLS_F_HTML_FORM":
					nove = "x-html-form";
					break;
				case "CLS_F_XSLT_TXT_SGN":
					nove = "sign";
					break;
				case "CLS_F_XSD_EDOC":
					nove = "schema";
					break;
				case "CLS_F_XML_DEF":
					nove = "x-xml-def";
					break;
				case "POSP":
					nove = "posp";
					break;
				default:
					break;
			}
			return nove;
		}


		//Metoda pro rozparsování xmlns
		//Např. https://schemas.gov.cz/vzory/2021/03/CLS-UpravyPBZ/2400/1.1
		public bool ParseXmlnsPosp(GString xmlns, out GString pospID, out GString pospVersion)
		{
			bool parsovano = false;
			GString[] split = xmlns.Split('/');
			int length = split.Length;
			double res = 0;
			// The last segment is accepted only if it contains a dot and parses as a number once
			// the dot is replaced by a comma.
			if (length > 0 && split[length - 1].Contains(".") && double.TryParse(split[length - 1].Value.Replace(".", ","), out res))
			{
				pospID = split[length - 2];
				pospVersion = split[length - 1];
				parsovano = true;
			}
			else
			{
				throw new GException(31955019, 31954012);
			}

			return parsovano;
		}

		public static EFormVersion FillEformVersion(GString version)
		{
			EFormVersion eFormVersion = new EFormVersion();
			// Only a version with exactly two parts is filled in. "1" or "1.1.0" leaves the
			// default EFormVersion, and a part that is not a number makes Int32.Parse throw.
			GString[] strVersion = version.Split('.');
			if (strVersion.Length == 2)
			{
				eFormVersion.Major = Int32.Parse(strVersion[0]);
				eFormVersion.Minor = Int32.Parse(strVersion[1]);
			}
			return eFormVersion;
		}

		[GTransactionException(31955035, 31954013, typeof(GException))]
		protected GString Trans_Commit_CallELE(byte[] Data, GString FileName, GString popis, bool bDownloadTest, GString Ix)
		{
			Loguj($@"Trans_Commit_CallELE - start |  FileName:{FileName}");
			GEle gEle = new GEle();
			// The ixb that ELE assigns to the upload comes back through outIX, and that ixb is
			// what this method returns.
			GString outIX = new GString(12), outLF = new GString(12);
			try
			{
				using (MemoryStream ms = new MemoryStream(Data))
				{
					gEle.UploadFile(ms, FileName, new GString(12), new GString(popis.Left(50)),
						new GString(12), new GString("888880400001B"), Ix, new GString(12), GString.Null, bDownloadTest,
						ref outIX, ref outLF);
				}
			}
			catch (System.Exception ex)
			{
				// Any upload failure, including a null Data array, becomes a GException that
				// carries only the message. The public CallELE wrapper then rolls back.
				throw new GException(-31955028, ex.Message);
			}
			return outIX;
		}


		private void FillDtowithIxb(GWflsfskDto form, GEformTemplaFileteUPVSEnum fileTypeEnum, GString ixb)
		{
			// Every property whose attribute names the given file type is set, so if several
			// properties share a type, all of them get the ixb.
			foreach (var item in GDtoAccessor.Get(form.GetType()))
			{
				object[] atributy = item.GetCustomAttributes(typeof(IGEformFileTypeAttribute), false);
				if (atributy != null && atributy.Length == 1)
				{
					//Pokud se jedná o správný atribut
					if ((atributy[0] as IGEformFileTypeAttribute).EformTemplaFile == fileTypeEnum)
					{
						item.SetValue(form, new GString(ixb));
					}
				}
			}

		}


		/// <summary>
		/// Returns GString.Null when no property is marked with the given type. When several are
		/// marked, the value of the last one wins.
		/// </summary>
		private GString FindInDtoByEnum(GWflsfskDto form, GEformTemplaFileteUPVSEnum fileTypeEnum)
		{
			GString ixb = GString.Null;
			foreach (var item in GDtoAccessor.Get(form.GetType()))
			{
				object[] atributy = item.GetCustomAttributes(typeof(IGEformFileTypeAttribute), false);
				if (atributy != null && atributy.Length == 1)
				{
					//Pokud se jedná o správný atribut
					if ((atributy[0] as IGEformFileTypeAttribute).EformTemplaFile == fileTypeEnum)
					{
						GString value = new GString((item.GetValue(form) as GString));
						if (value != null)
						{
							ixb = value;
						}
					}
				}
			}
			return ixb;
		}
		#endregion

		#region Ostatní
		public byte[] GetEformFileFromEle(GWflsfskDto formRow, GEformTemplaFileteUPVSEnum enumFile)
		{
			Loguj($@"GetEformFileFromEle - start");
			// The ixb is read from the row in memory, not from the database.
			GString ixb = FindInDtoByEnum(formRow, enumFile); //Zjistíme si ixbečko z db ohledně uložených formulářů
			return GetEformFileFromEle(ixb);
		}

		public bool IsEformFileInDto(GWflsfskDto formRow, GEformTemplaFileteUPVSEnum enumFile)
		{
			bool jeSoubor = false;
			Loguj($@"IsEformFileInDto - start");
			GString ixb = FindInDtoByEnum(formRow, enumFile); //Zjistíme si ixbečko z db ohledně uložených formulářů
			// Uses the same test as JeSouborVGinisDB, so UpvsEmpty counts as no file.
			if (ixb != null && !ixb.IsNullOrEmpty && ixb != UpvsEmpty)
			{
				jeSoubor = true;
			}
			Loguj($@"IsEformFileInDto - return {jeSoubor}");
			return jeSoubor;
		}

		/// <summary>
		/// Metoda pro stažení souboru z elektronické knihy gynis (uložiště
		/// </summary>
		/// <param name="ixb">Ixbečko souboru.</param>
		/// <returns>Pole bytů.</returns>
		public byte[] GetEformFileFromEle(GString ixb)
		{
			//kontrola jestli není ixs nebo ixb prázdné
			//Pokud není, tak načteme příslušné soubory pomocí metody SearchFile().

			if (ixb == null || ixb.IsNullOrEmpty)
			{
				// Both the empty check and the UpvsEmpty check run before ELE is called. Callers
				// can tell them apart, because a missing identifier throws 31955053 and a file
				// absent on UPVS throws 31955031.
				Loguj($@"GetEformFileFromEle -  Při pokusu o stažení souboru s metadaty formuláře nepřišel identifikátor.");
				throw new GArgumentNullException(31955053, 31954034);
			}
			if (ixb == UpvsEmpty)
			{
				Loguj($@"GetEformFileFromEle -  Na UPVS nebyl dohledán potřebný soubor pro vygenerování formuláře.");
				throw new GException(31955031, 31954023);
			}

			//Nyní máme načtený soubor z DB, resp. jeho role v systému.
			//Nyní načteme soubor z ELE
			byte[] bytes = DownloadFromEle(ixb, true);
			// A null result means that DownloadFromEle found no ELE row or got an empty stream.
			if (bytes == null)
			{
				Loguj($@"GetEformFileFromEle -  Při pokusu o stažení souboru s metadaty formuláře z uložiště, se nevrátili žádná data. Ixb: {ixb}");
				throw new GArgumentNullException(31955052, 31954033, ixb);
			}
			return bytes;
		}
		#endregion

	}
}
