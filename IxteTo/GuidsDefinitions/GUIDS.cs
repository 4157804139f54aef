/*
 * Keeps COM-style identifiers as public string constants in one static class so other assemblies
 * can refer to them by name instead of repeating literals. There is no logic or state: every
 * member is a `const string`, grouped into regions by the component each value belongs to. Most
 * values are GUID text, and a few are dotted program identifiers. Because C# copies `const` values
 * into each assembly that reads them at compile time, changing a value here only reaches a caller
 * once that caller is rebuilt.
 */
using IxteTo.GuidsDefinitions;

namespace IxteTo.GuidsDefinitions
{
	/// <summary>
	/// Being static with only constants, the class cannot be instantiated or hold runtime state,
	/// and its values are valid wherever C# requires a compile-time constant, such as attribute
	/// arguments.
	/// </summary>
	public static class GUIDS
	{
		/// <summary>
		/// This value and every other `LIBID_` and `APPID_` value here are wrapped in braces, while
		/// most `CLSID_` and all `UUID_` values are not; code that compares these strings as text
		/// must account for that, whereas `System.Guid` parsing accepts both forms.
		/// </summary>
		public const string LIBID_DEFINE_tsBridaRoDatafeed						=	"{9f01a0e3-0988-4de1-96bc-05099b77d464}";
		//From Plugins.cs
		#region From Plugins.cs

		public const string CLSID_DEFINE_BridaRoDataFeedPlugin       = "4c092a1d-699d-4e56-bfff-52a0b7c19690";
		/// <summary>
		/// These `CLSID_DEFINE_` values have no braces, so code that expects the braced form has to
		/// add them.
		/// </summary>
		public const string CLSID_DEFINE_BridaRoDataFeedProxy        = "6630a652-0124-42cd-a18b-7f65b7f6c884";
		public const string CLSID_DEFINE_CynoDor         = "d4c75521-013d-499a-99a1-5bc1beffc3c1";
		#region From GuidsDefinitions.cs

		/// <summary>
		/// A dotted program identifier rather than a GUID; it cannot be parsed with `System.Guid`
		/// and is looked up by name instead.
		/// </summary>
		public const string BridaRoProgID			                            = "TALLALIO64.BridaRoDFImpl.BridaRoDF.2";
		/// <summary>
		/// Braced, unlike the two `UUID_` values below it, so the group mixes both formats.
		/// </summary>
		public const string CLSID_BridaRoServer							            = "{b1b867f9-e4cb-4b8b-8d11-4471f51fb185}";
		public const string UUID_IBridaRoServerHost						          = "c7fc3a74-5aa3-454b-a84a-8b1579bbbfc2";
		public const string UUID_CBridaRoServerHost						          = "f6c59937-610d-4ac1-a95f-bd1fe17c8acb";


        #endregion																
		/// from tsQuoteManager

		public const string CLSID_DEFINE_QuoteManagerApp						        =	"{781103b1-a9bd-4fe0-bcda-6d010e10f147}";
		/// <summary>
		/// Both `QuoteManager` entries here are braced, while the plugin identifiers that follow
		/// are not.
		/// </summary>
		public const string CLSID_DEFINE_QuoteManagerUniqueEvent	  		  =	"{ba991e91-5ff8-4e70-84eb-de150b333894}";

		/// <summary>
		/// Each plugin class identifier in this block is a distinct value; a new entry needs a
		/// freshly generated GUID, because copying an existing one makes two names carry the same
		/// identity.
		/// </summary>
		public const string CLSID_DEFINE_CqmAscMappingPlugin			    		=	"89867ec7-988b-4cec-b023-54b2b2d5702f";
		public const string CLSID_DEFINE_CqmAddSymbolPlugin		        		=	"9f902638-4830-4d7b-bfc1-dc2deb6e0064";
		public const string CLSID_DEFINE_CqmAscExportPlugin						  =	"351ef2dc-6d8f-467d-8e50-8d2950799e3b";
		public const string CLSID_DEFINE_CqmAscImportPlugin	    				=	"9dd0bd09-8f6f-40cb-9056-0e295363f4db";
		public const string CLSID_DEFINE_CqmDownloaderPlugin  				    =	"b7449b69-c57e-40b4-9383-b4e8d5c3979e";
		public const string CLSID_DEFINE_CqmDataFeedsPlugin								=	"334d7b17-fcda-4777-800e-c5ac342aaaa5";
		public const string CLSID_DEFINE_CqmDFAddSymbolPlugin				      =	"74da6049-0b5a-4de6-8ec4-5d9c35953d9a";
		public const string CLSID_DEFINE_CqmEditSymbolPlugin						  =	"674fa068-e68f-42eb-81ec-3d79ead28fb9";
		public const string CLSID_DEFINE_CqmExchangesPlugin								=	"55a188a4-47c8-4432-b4e9-5265ede04c29";
		public const string CLSID_DEFINE_CqmSessionTemplatesPlugin			    =	"b446d657-a441-4e23-8803-15bb1d94a022";
		public const string CLSID_DEFINE_CqmEditDataPlugin						    =	"12353cd5-b4e7-435a-bfa8-f248ed6e8acb";
		public const string CLSID_DEFINE_CqmHolidaysPlugin								=	"5775eba2-a921-4b5c-8d8b-b889ec4dc6d2";
		public const string CLSID_DEFINE_CqmImportSymbolsPlugin			      =	"77c1747e-6350-4669-bd18-eacd6f968cb2";
		public const string CLSID_DEFINE_CqmSymbolDictionaryPlugin		      =	"82f7a3aa-582c-4857-9a7d-faa402a7f006";
		public const string CLSID_DEFINE_CqmExpirationRulePlugin		    		=	"6ab4a477-f272-4d83-8d69-42c315f909fe";
		public const string CLSID_DEFINE_CqmImportExportPlugin				      =	"f7765571-60de-4be0-9dac-0f8a80d88fb8";

		/// <summary>
		/// These listener and sink identifiers follow the same unbraced format as the plugin block
		/// above and keep their suffix naming exactly as written.
		/// </summary>
		public const string CLSID_DEFINE_CCustomStorageNotifySink_AscMapping									=	"8f6f2fb6-486c-49e6-945e-3500569fed10";
		public const string CLSID_DEFINE_CtsPreviewListener_qmExportData										=	"8e9b3f42-0d62-4c15-9fed-29929b506ff2";
		public const string CLSID_DEFINE_CtsStorageListener_qmExportData										=	"fdde8a05-7ad5-43ca-bde5-ab2d40453b39";
		public const string CLSID_DEFINE_CConnectionStatusListener_qmDataFeeds							=	"28ac1278-12e9-44d2-ac6b-c04b73b50900";
		public const string CLSID_DEFINE_CItsStorageListener_qmEditData										=	"07907b49-83d5-4f92-ae36-5e7743f4e652";
		public const string CLSID_DEFINE_CCustomStorageNotifySink_DataCollect	=	"fe409acc-82d7-4387-8208-ac5c662eeeff";
		
		/// <summary>
		/// A second group of unbraced class identifiers; their position inside the `Plugins.cs`
		/// region only groups them in the source and has no effect on the compiled values.
		/// </summary>
		public const string CLSID_DEFINE_CSymbolDownloaderListener								=	"cc66bbc9-e78c-4193-bffd-17f314a98a56";
		public const string CLSID_DEFINE_CIqmDataSink_AscMapping									=	"ceb9f8fb-bad0-4b44-9e73-08d99006b735";
		public const string CLSID_DEFINE_CItemStateInfoHolder											=	"b64bae58-98e6-41c8-b79c-33f7eabf0482";
		public const string CLSID_DEFINE_CSymbolList															=	"a74a70b7-740c-4b8a-b185-e1ad0c334787";
		
		/// <summary>
		/// Unbraced, like the other `CLSID_DEFINE_` entries that close the `Plugins.cs` region.
		/// </summary>
		public const string CLSID_DEFINE_CtsSubMenu																	=	"f63e0ded-5feb-421d-aa1d-8ad53fb7a699";
		public const string CLSID_DEFINE_CLogReader																	=	"01518f65-87b3-44a1-b5d3-b9af1d39fd6f";
		public const string CLSID_DEFINE_CLogWriter																	=	"08ea94be-dcee-4455-95b1-654603c1f515";
		public const string CLSID_DEFINE_CtsPlugins																	=	"82265079-e884-4abb-a188-3ece72ec2d29";

		#endregion

		#region From QuoteExtentions.cs
		/// <summary>
		/// These three adapter class identifiers are unbraced and share the region with the
		/// interface identifiers below.
		/// </summary>
		public const string CLSID_DEFINE_CExchangeEditAdpt						      =	"c2847731-0e3f-4cf4-8ebe-610e6c0ce05f";
		public const string CLSID_DEFINE_CAddSymbolAdpt								      =	"e10ff39b-585f-46d5-8dd2-22fcd07db98c";
		public const string CLSID_DEFINE_CEditSymbolAdpt							      =	"b679b836-8973-4bf0-8ced-5b9bdb396e71";
		
		/// <summary>
		/// All `UUID_DEFINE_` values in this region are unbraced GUID text for interfaces; they
		/// differ from the class identifiers only by name prefix, not by format.
		/// </summary>
		public const string UUID_DEFINE_ItsEditSymbolPlugin										=	"d13a8b02-5c84-4c3b-acf2-86d91ab3bac8";
		public const string UUID_DEFINE_ISessionTemplatesPlugin								=	"f7c20384-65d3-4fe3-aa9d-79c0de777af7";

		/// <summary>
		/// Because each constant is inlined at compile time, renaming one breaks callers at build
		/// time, but changing its value fails silently in any caller that is not rebuilt.
		/// </summary>
		public const string UUID_DEFINE_ILogReader														=	"bbcc9cff-d865-4342-9986-2dd6e926b1d0";
		public const string UUID_DEFINE_ILogWriter														=	"71f5cb97-23f2-4d35-a6e8-ba294363c151";
		public const string UUID_DEFINE_ItsPlugins														=	"cf691b7b-fa10-4a99-84e4-a44462073652";
		public const string UUID_DEFINE_ItsExchangeEditDlgAdapt								=	"273989bc-d364-45ae-9c0d-a3ea0650c576";
		public const string UUID_DEFINE_ItsAddSymbolDlgAdapt									=	"2a86eb3d-5c91-4a0c-923d-b0534bdfffc4";
		public const string UUID_DEFINE_ItsEditSymbolDlgAdapt								=	"9243c373-71da-4b5a-b9da-a12a6cae8c3e";
		public const string UUID_DEFINE_ItsPlugin															=	"0edac6fe-0806-4dfd-87df-befb80515446";
		public const string UUID_DEFINE_ItsColumnProvider													=	"f0fbe24b-8d96-4eda-ae70-a09bd6db9254";
		public const string UUID_DEFINE_ItsColumnContainer												=	"84d81964-e9be-40e3-b5b9-d492234fce9c";
		public const string UUID_DEFINE_IqmExpirationRulesPlugin							=	"c40ca5ce-dee7-477e-a34c-7fe0d200dd56";
		public const string UUID_DEFINE_IqmViewInfo														=	"ed8a6331-f213-4e46-a4e0-8b925b7d9239";
		#endregion
		#region From Glob.cs
		/// <summary>
		/// Every library identifier in this region is braced, matching
		/// `LIBID_DEFINE_tsBridaRoDatafeed` at the top of the class.
		/// </summary>
		public const string LIBID_DEFINE_AscMapping														=	"{21d3df46-4c69-4400-acaf-ca94316e0428}";
		public const string LIBID_DEFINE_qmAddSymbol													=	"{e575554f-8dea-4203-bb69-e9fb145c4a10}";
		public const string LIBID_DEFINE_qmExportData													=	"{d609bae9-af39-43ce-b431-4e44ad317637}";
		public const string LIBID_DEFINE_qmImportData													=	"{25cab4ac-4b49-4864-9dea-718f56d0f5f4}";
		public const string LIBID_DEFINE_qmSymbolDownLoader										=	"{ea884f78-def1-4975-ab55-3be6b88e51fd}";
		public const string LIBID_DEFINE_qmDataFeeds													=	"{55ae6547-ee89-4b81-99b6-e2794ee00762}";
		public const string LIBID_DEFINE_qmDFAddSymbol												=	"{309a2b81-c3c9-48e0-87d8-0b79d736bc72}";
		public const string LIBID_DEFINE_qmEditSymbol													=	"{c5493be0-c96b-4522-bffb-e86c5ffe6ed8}";
		public const string LIBID_DEFINE_qmExchanges													=	"{cb1a9e37-8597-4415-9962-e8eb9cfbf4d4}";
		public const string LIBID_DEFINE_qmSessionTemplates										=	"{3cdcd363-d4e6-4426-9e01-85f3e5524ae0}";
		public const string LIBID_DEFINE_qmtsEditData													=	"{754a96e8-2997-4f56-92f2-a79f66b383a9}";
		public const string LIBID_DEFINE_qmHolidays														=	"{94f2f2d0-bfe9-4ef2-9ee1-24674e656db0}";
		public const string LIBID_DEFINE_qmImportSymbols											=	"{98f016d8-3e9f-4c86-a056-abdb5f0b479f}";
		public const string LIBID_DEFINE_qmSymbolDictionary										=	"{81e4da2b-dabc-4f16-a9bb-a32b55fb89f1}";
		public const string LIBID_DEFINE_qmExpirationRules										=	"{e4dd9009-b9d5-401c-8157-3cc5443271b9}";
		public const string LIBID_DEFINE_qmIEPlugin														=	"{b661c6b5-50d2-43b6-bda6-4c3026757a7a}";
		public const string LIBID_DEFINE_qmPortfolio													=	"{628e552a-810c-4632-92a6-890a37cedcf6}";
		public const string LIBID_DEFINE_tsLogger   													=	"{23ba28e2-8c17-4584-afae-ace1c373d629}";
		public const string LIBID_DEFINE_tsPlugins   													=	"{5e1f9d29-788a-4847-858b-58587646d0bd}";
		
		/// <summary>
		/// The application identifiers are also all braced, so within this region only the prefix
		/// tells them apart from the `LIBID_` values.
		/// </summary>
		public const string APPID_DEFINE_qmAscMapping													=	"{82150ef2-7bd7-4ca4-b7c1-d9027e5a5724}";
		public const string APPID_DEFINE_qmExportData													=	"{46caa050-2b6d-43fd-bbc2-aa488c1ca5cd}";
		public const string APPID_DEFINE_qmSymbolDownLoader										=	"{3c8e697c-0677-4234-8312-cb33d1c1958e}";
		public const string APPID_DEFINE_qmDataFeeds													=	"{ca7d2544-4946-4cf1-be75-c46902085eb6}";
		public const string APPID_DEFINE_qmDFAddSymbol												=	"{4c33693a-978c-4aaf-8eac-6e98d25ace31}";
		public const string APPID_DEFINE_qmtsEditData													=	"{a19f644a-f137-45a3-84d3-fb7cf127cf58}";
		#endregion
		#region From LMAX
		/// <summary>
		/// The two `_MODULE` identifiers in this region are braced, while the other GUID values
		/// here are not, so the format differs even inside one region.
		/// </summary>
		public const string CLSID_FenraDorProxy_MODULE = "{b6409570-230e-44d0-96b6-172819cb2c43}";
		public const string UUID_IFenraDorIniter = "a126c62a-3cb1-4590-ab0a-f99b627a3ba1";
		public const string CLSID_CFenraDorProxy = "6ff638a5-5a93-4bcb-a959-23d32599e9fe";
		/// <summary>
		/// A dotted program identifier like `BridaRoProgID`; it is matched as text, not parsed as a
		/// GUID.
		/// </summary>
		public const string PROG_ID_FenraDorImpl = "GARNEVEX.FenraDor.1";
		public const string CLSID_FenraDorImpl = "066691c8-a9c5-47c3-9a51-cb43b589bac6";
		public const string CLSID_LMAXServerHost_MODULE = "{811834a7-c8f5-425b-b050-7aacb604eccb}";
		public const string UUID_ILMAXServerHost = "1554656c-edae-4e03-9d79-146dd6cb11b1";
		public const string CLSID_CServerHost = "fadc04c1-2644-4965-986c-743d6f127960";
		public const string CLSID_LMAXTradingPluginPropWindow = "b1c2a6bf-f732-45bd-aa23-1d3b945221ee";
		public const string PROG_ID_LMAXTradingPlugin = "GARNEVEX.LMAXTradingPlugin.1";
		public const string CLSID_LMAXTradingPlugin = "e95d3559-2ffb-4f92-8451-ec7fcebbd083";
		#endregion
		#region From PrireVio
		/// <summary>
		/// Identifiers in this final region drop the `DEFINE_` braces convention entirely and are
		/// all unbraced GUID text.
		/// </summary>
		public const string CLSID_DEFINE_BridaRoPluginPlugin = "beb5e660-9d58-41a7-9600-6d4f555fa5c6";
		public const string CLSID_DEFINE_BridaRoPlugin = "f10081f9-f2a2-4257-875b-968ca3616dd0";
		public const string CLSID_DEFINE_PropWindow = "4d743dc7-ecd1-410d-8f0e-e6646f971c09";
		/// <summary>
		/// Shares its name with the `ConnectionParams` type that `IBridaRoService.Connect` accepts,
		/// but nothing shown here links the constant to that type.
		/// </summary>
		public const string CLSID_DEFINE_ConnectionParams = "1f362ea3-509f-4a19-9e6a-2391ee488292";
		public const string CLSID_DEFINE_AdditionalParams = "1e46e2b0-d446-459f-9a82-56e23c32604e";
		#endregion
	}
}
