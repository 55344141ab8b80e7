/*
 * Runs the MARC tool set from the command line. It parses switches into local settings: source and
 * destination paths, one operation name, a character-set mode, a batch flag, XSLT and rules paths,
 * and linking options. It then runs exactly one operation branch, which calls a mengine60,
 * marcvalidator or meedit60 object and prints a record or file count with the elapsed seconds.
 * With no arguments it asks for source, destination and break/make instead. IsMARC chooses between
 * MARC and mnemonic handling, the path helpers find the application, shadow and per-user config
 * folders, and the static RecordCount is reset before link building and advanced by the progress
 * handler.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Net.Security;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Xml.Schema;


namespace cmarcedit
{
	/// <summary>
	/// Holds only static members, so Main and its helpers share state only through RecordCount and
	/// the paths each call rebuilds.
	/// </summary>
	class ConsoleDriver
	{
        /// <summary>
        /// Progress counter for the link-building branch; Main sets it to zero just before
        /// subscribing objE_UpdateStatus, and each raised status event adds one.
        /// </summary>
        private static int RecordCount = 0;
        /// <summary>
        /// Treats a file as binary MARC when its first five characters are all digits. A MARC
        /// leader starts with a five-digit record length, while mnemonic text starts with other
        /// characters, so the validate, character and buildlinks branches use this to pick a code
        /// path.
        /// </summary>
        private static bool IsMARC(String sSource)
        {
            //read first 1024 characters
            char[] chars = new char[1024];
            // FileMode.Open throws when the file is missing; the validate and buildlinks branches
            // check File.Exists before calling here, while the character branch does not.
            System.IO.Stream oStream = new System.IO.FileStream(sSource, System.IO.FileMode.Open);
            // Code page 1252 maps every byte to one character, so the first five characters
            // correspond one to one with the first five bytes of the file.
            System.IO.StreamReader oSR = new System.IO.StreamReader(oStream, System.Text.Encoding.GetEncoding(1252));
            // Reads up to 1024 characters, but only positions 0 to 4 are tested. For a file
            // shorter than five characters the unread slots stay '\0', which is not a number, so
            // such a file is reported as not MARC.
            oSR.Read(chars, 0, 1024);
            oSR.Close();
            oStream.Close();

            // For example, a leader starting "01234" passes all five checks, while "=LDR " fails
            // on the first character.
            for (int i = 0; i < 5; i++)
            {
                if (Char.IsNumber(chars[i]) == false)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Wraps a value in double quotes and escapes embedded quotes with a backslash so the task
        /// branch can pass paths containing spaces as single arguments to the child process.
        /// </summary>
        private static string QuoteArgument(string sValue)
        {
            // A null value becomes an empty quoted argument ("") instead of throwing on Replace.
            if (sValue == null)
            {
                sValue = "";
            }
            // Example: a"b becomes "a\"b", and C:\My Files\x.mrc becomes "C:\My Files\x.mrc".
            return "\"" + sValue.Replace("\"", "\\\"") + "\"";
        }

		/// <summary>
		/// Main runs in three phases: collect settings from args or from prompts, run the one
		/// branch matching sOperation, then print a final newline. Some failures return early with
		/// a message; others only print an error number from the engine.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// Records per output file for the split operation; the -records switch replaces this
			// default of 1000.
			int iRecs=1000;
            string sDate="";

            //get the last written date
            FileInfo fi = new FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // Builds the "Modified" date for the banner from the assembly file's last write time;
            // month and day are not zero-padded.
            sDate = fi.LastWriteTime.Year.ToString() + "/" + fi.LastWriteTime.Month.ToString()
                        + "/" + fi.LastWriteTime.Day.ToString();

            //argument variables
			string sSource="";
			// Destination path; the batch forms of marctoxml and xmltomarc reuse it as a
			// semicolon-separated list of file extensions to select.
			string sDest="";
            // Rules file for the validator; xmltomarc also passes it to ReadXMLtoMARC.
            string sRules = "";
			// XSLT set by -mxslt, used only by the xmlmarc branch.
			string sXSLT = "";
            // XSLT set by -xslt, used by the xml, marctoxml and xmltomarc branches.
            string sXMLXSLT = "";
			// Operation name; each operation switch overwrites it, so the last one on the command
			// line wins.
			string sOperation="";
			// Task file path for the task operation, passed on to MarcEdit.exe.
			string sTask="";
            // Comma-separated linking options, read only by the buildlinks branch.
            string sOptions="";

            
            // Banner text shown by -help and at the start of interactive mode.
            string sHeader = "***************************************************************\n" +
                             "* MarcEdit 6.2 Console Application                         \n" + 
                             "* By Pat Example                                                \n" + 
                             "* email: maintainer@example.com\t\t\t\t\t\t\n" + 
                             "* Modified: " + sDate + "                                \n" + 
                             "***************************************************************\n";

			// Character-set mode chosen on the command line: 1 default, 2 for -raw, 3 for -marc8,
			// 4 for -utf8. Most branches remap it to the numbering their engine call expects
			// before using it.
			int iMarcMaker = 0;

            // Shared engine instance for every branch except buildlinks, which creates its own;
            // switches such as -pd configure this instance during parsing.
            mengine60.mengine60 oMnemonic = new mengine60.mengine60();
            // Set before any engine call; several branches print the engine's COMOutput text after
            // a successful run.
            oMnemonic.IsCOM = true;

            // Record or file count returned by the engine; its meaning depends on the branch.
            int iCount=0;
            // Error number filled by the engine calls through out parameters; most single-file
            // branches treat any value above zero as failure.
            int iError = 0;

            // Set by -batch; it switches break, marcxml, xmlmarc, make, marctoxml and xmltomarc
            // from one file to many.
            bool blnBatchProcess = false;
            // Set by -clean; passed to the validator so invalid records are split out instead of
            // only being reported.
            bool blnCleanFile = false;

			//Default Mnemonic
			iMarcMaker=1;


			//Check argument count -- if no args grab input.
			if (args.Length > 0)
			{	
				// Switches are matched exactly and are case-sensitive. Switches that take a value
				// read args[i+1] and advance i so the value is not parsed as a switch, so each of
				// them needs its value directly after it.
				for (int i=0; i<args.Length; i++)
				{
					if (args[i] == "-pd")
					{
						// Turns on the engine's PanicDump mode; the help text describes it as
						// noting malformed records and continuing instead of stopping.
						oMnemonic.PanicDump = true;
					}
					else if (args[i] == "-validate")
					{
                        // validate checks structure only unless -rules is also given; see the
                        // validate branch.
                        sOperation="validate";
					}
					else if (args[i] == "-batch")
					{
						// The flag alone changes nothing; each operation branch reads it to choose
						// between its batch call and its single-file call.
						blnBatchProcess = true;
					}
                    else if (args[i] == "-ext")
                    {
                        // Sets the destination like -d but without creating or emptying the file;
                        // batch marctoxml and xmltomarc read this value as an extension list.
                        sDest = args[i+1];
                        i++;
                    }
                    else if (args[i] == "-clean")
                    {
                        blnCleanFile = true;
                    }
                    else if (args[i] == "-rules")
                    {
                        // Rules path resolution: if the path as given is not a file, the current
                        // directory is tried; if neither exists the original text is kept, and the
                        // validate branch then stops.
                        sRules = args[i+1];
                        if (File.Exists(sRules) == false)
                        {
                            if (File.Exists(System.Environment.CurrentDirectory + Path.DirectorySeparatorChar + sRules) == true)
                            {
                                sRules = System.Environment.CurrentDirectory + Path.DirectorySeparatorChar + sRules;
                            }
                        }
                        i++;
                       
                    }
                    else if (args[i] == "-s")
                    {
                        // Source resolution follows the same two-step rule as -rules. A missing
                        // source is not reported here; later branches either check for it or fail
                        // inside the engine.
                        sSource = args[i+1];
                        if (File.Exists(sSource) == false)
                        {
                            if (File.Exists(System.Environment.CurrentDirectory + Path.DirectorySeparatorChar + sSource) == true)
                            {
                                sSource = System.Environment.CurrentDirectory + Path.DirectorySeparatorChar + sSource;
                            }
                        }
						i++;
                    }
					else if (args[i] == "-mxslt")
					{
						// Unlike -rules and -s, an XSLT that is found in neither location stops
						// the program at once.
						sXSLT = args[i+1];
                        if (File.Exists(sXSLT) == false)
                        {
                            if (File.Exists(System.Environment.CurrentDirectory + Path.DirectorySeparatorChar + sXSLT) == true)
                            {
                                sXSLT = System.Environment.CurrentDirectory + Path.DirectorySeparatorChar + sXSLT;
                            }
                            else
                            {
                                // Returns from Main directly, so no operation runs and the final
                                // newline is not printed.
                                System.Console.WriteLine(sXSLT + " was unable to be located.  Stopping.");
                                return;
                            }
                            i++;
                        }
					}
                    else if (args[i] == "-xslt")
                    {
                        // Same lookup-or-stop rule as -mxslt, stored separately for the XML-based
                        // operations.
                        sXMLXSLT = args[i + 1];
                        if (File.Exists(sXMLXSLT) == false)
                        {
                            if (File.Exists(System.Environment.CurrentDirectory + Path.DirectorySeparatorChar + sXMLXSLT) == true)
                            {
                                sXMLXSLT = System.Environment.CurrentDirectory + Path.DirectorySeparatorChar + sXMLXSLT;
                            }
                            else
                            {
                                System.Console.WriteLine(sXMLXSLT + " was unable to be located.  Stopping.");
                                return;
                            }
                            i++;
                        }
                    }
					else if (args[i] == "-d")
					{
						// Creates or truncates the destination file right away, so an existing
						// file at this path is emptied even if the operation later fails.
						sDest = args[i+1];
                        try
                        {
                            // Any failure here is swallowed, for example when the destination is a
                            // folder for split or a path in a directory that does not exist, and
                            // parsing continues.
                            FileStream fsDest = System.IO.File.Create(sDest);
                            fsDest.Close();
                        }
                        catch
                        {

                        }
						i++;
					}
                    else if (args[i] == "-task")
                    {
                        // The task file path is the next argument; source and destination are
                        // forwarded to the external process unchanged.
                        sOperation = "task";
                        sTask = args[i + 1];
                        i++;
                    }
                    else if (args[i] == "-buildlinks")
                    {
                        sOperation = "buildlinks";
                    }
                    else if (args[i] == "-options")
                    {
                        // The options string must be a single argument with no spaces between
                        // entries, because the buildlinks branch splits it only on commas.
                        sOptions = args[i + 1];
                    }      
					else if (args[i] == "-break")
					{
						sOperation="break";
					}
					else if (args[i] == "-make")
					{
						sOperation = "make";
					}
					else if (args[i] == "-marcxml")
					{
						sOperation = "marcxml";
					}
                    else if (args[i] == "-xmlmarc")
                    {
                        sOperation = "xmlmarc";
                    }
                    else if (args[i] == "-marctoxml")
                    {
                        sOperation = "marctoxml";
                    }
                    else if (args[i] == "-xmltomarc")
                    {
                        sOperation = "xmltomarc";
                    }
                    else if (args[i] == "-xml")
                    {
                        sOperation = "xml";
                    }
					else if (args[i] == "-split")
					{
						sOperation = "split";
					}
					else if (args[i] == "-join")
					{
						sOperation = "join";
					}
					else if (args[i] == "-character")
					{
						sOperation = "character";
					}
					else if (args[i] == "-raw")
					{
						// Values 2, 3 and 4 are mutually exclusive; whichever of -raw, -utf8 or
						// -marc8 appears last decides the mode.
						iMarcMaker = 2;
					}
                    else if (args[i] == "-utf8")
                    {
                        iMarcMaker = 4; 
                    }
                    else if (args[i] == "-marc8")
                    {
                        iMarcMaker = 3;
                    }
					else if (args[i] == "-records")
					{
						// Convert.ToInt32 throws on text that is not a number, which ends the
						// program before any operation runs.
						iRecs = Convert.ToInt32(args[i+1]);
						i++;
                    }
                    else if (args[i] == "-help" || args[i] == "-h")
                    {
                        // Help prints usage and returns at once, even if an operation switch came
                        // earlier on the command line.
                        Console.Write(sHeader);
                        Console.WriteLine("Arguments:");
                        Console.WriteLine("\t-s:\tPath to file to be processed.\n\t\t\tIf calling the join utility, source must be files \n\t\t\tdelimited by the \";\" character");
                        Console.WriteLine("\t-d:\tPath to destination file.\n\t\t\t  If call the split utility, dest should specify a folder \n\t\t\twhere split files will be saved.\n\t\t\tIf this folder doesn't exist, one will be created.");
                        Console.WriteLine("\t-rules:\tRules file for the MARC Validator.");
                        Console.WriteLine("\t-mxslt:\tPath to the MARCXML XSLT file.");
                        Console.WriteLine("\t-xslt:\tPath to the XML XSLT file.");
                        Console.WriteLine("\t-batch:\tSpecifies Batch Processing Mode");
                        Console.WriteLine("\t-character:\tSpecifies character conversion mode.");
                        Console.WriteLine("\t-break:\tSpecifies MarcBreaker algorithm");
                        Console.WriteLine("\t-make:\tSpecifies MarcMaker algorithm");
                        Console.WriteLine("\t-marcxml:\tSpecifies MARCXML algorithm");
                        Console.WriteLine("\t-xmlmarc:\tSpecifics the MARCXML to MARC algorithm");
                        Console.WriteLine("\t-marctoxml:\tSpecifies MARC to XML algorithm");
                        Console.WriteLine("\t-xmltomarc:\tSpecifies XML to MARC algorithm");
                        Console.WriteLine("\t-xml:\tSpecifies the XML to XML algorithm");
                        Console.WriteLine("\t-validate:\tSpecifies the MARCValidator algorithm.  If -rules options is present, validation validates against rules.  Without, it validates structure");
                        Console.WriteLine("\t-clean:\tIf present with the -validate option, the program will clean invalid records from the file.  If not set, the program will just return structure errors.");
                        Console.WriteLine("\t-task:\tPath of a task file to run.  Must have a -s and -d values defined");
                        Console.WriteLine("\t-join:\tSpecifies join MARC File algorithm");
                        Console.WriteLine("\t-split:\tSpecifies split MARC File algorithm");
                        Console.WriteLine("\t-records:\tSpecifies number of records per file [used with split command].");
                        Console.WriteLine("\t-raw:\t[Optional] Turns of mnemonic processing (returns raw data)");
                        Console.WriteLine("\t-utf8:\t[Optional] Turns on UTF-8 processing");
                        Console.WriteLine("\t-marc8:\t[Optional] Turns on MARC-8 processing");
                        Console.WriteLine("\t-pd:\t[Optional] When a Malformed record is encountered, it will modify the process from a stop process to one where an error is simply noted and a stub note is added to the result file.");
                        Console.WriteLine("\t-buildlinks:\tSpecifies the Semantic Linking algorithm\nThis function needs to be paired with the -options parameter");
                        // The options text documents the formats the buildlinks branch parses:
                        // bare keywords, plus viaf or oclcworkid with a value after a colon.
                        Console.WriteLine("\t-options\tSpecifies linking options to use: example: lcid,viaf:lc,oclcworkid:001,autodetect,3xx" + 
                            "\t\tlcid: utilizes id.loc.gov to link 1xx/7xx data\n\t\tautodetect: autodetects subjects and links to know values\n\t\toclcworkid: inserts link to oclc work id if present\n\t\t3xx: autodetects values in 3xx fields and links to known values\n\t\tviaf: linking 1xx/7xx using viaf.  Specify index after colon. If no index is provided, lc is assumed.\n\t\t\tVIAF Index Values:\n\t\t\tall -- all of viaf\n\t\t\tnla -- Australia's national index\n\t\t\tvlacc -- Belgium's Flemish file\n\t\t\tlac -- Canadian national file\n\t\t\tbnc -- Catalunya\n\t\t\tnsk -- Croatia\n\t\t\tnkc -- Czech.\n\t\t\tdbc -- Denmark (dbc)\n\t\t\tegaxa -- Egypt\n\t\t\tbnf -- France (BNF) \n\t\t\tsudoc -- France (SUDOC)\n\t\t\tdnb -- Germany\n\t\t\tjpg -- Getty (ULAN)\n\t\t\tbnc+bne -- Hispanica\n\t\t\tnszl -- Hungary\n\t\t\tisni -- ISNI\n\t\t\tndl -- Japan (NDL) \n\t\t\tnli -- Israel \n\t\t\ticcu -- Italy \n\t\t\tLNB -- Latvia \n\t\t\tLNL -- Lebannon \n\t\t\tlc -- LC (NACO)\n\t\t\tnta -- Netherlands\n\t\t\tbibsys -- Norway\n\t\t\tperseus -- Perseus\n\t\t\tnlp -- Polish National Library\n\t\t\tnukat -- Poland (Nukat)\n\t\t\tptbnp -- Portugal\n\t\t\tnlb -- Singapore\n\t\t\tbne -- Spain\n\t\t\tselibr -- Sweden\n\t\t\tswnl -- Swiss National Library\n\t\t\tsrp -- Syriac\n\t\t\trero -- Swiss RERO\n\t\t\trsl -- Russian \n\t\t\tbav -- Vatican\n\t\t\twkp -- Wikipedia\n");
                        Console.WriteLine("\t-help:\tReturns usage information");
                        return;
                    }
				}
             }
            else
            {
				//If no arguments are passed,  grab the information we need
				//first, the source file.
				Console.Write(sHeader); 
				// Interactive mode fills only source, destination and operation; every other
				// setting keeps its default, including character mode 1 and no batch processing.
				Console.Write("Source File: ");
				sSource = Console.ReadLine();
				//And destination file.
				Console.Write("Destination File: ");
				sDest = Console.ReadLine();
                
				// Keeps prompting until the answer is exactly "break" or "make" after trimming;
				// any other text clears sOperation so the loop asks again.
				while (sOperation.Length == 0)
				{
					//And type of operation.
					Console.Write("Type of operation: (break/make): ");
					// Console.ReadLine returns null once input ends, and Trim would then throw.
					sOperation=Console.ReadLine().Trim();

					//Last check to make sure before we move on.
					if (sOperation!="break" && sOperation!="make")
					{
						Console.WriteLine("You must enter \"make\" or \"break\"...\n");
						sOperation="";
        
					}
				}
            }
            //Check operation and start process.
			Console.WriteLine("Beginning Process...");
            // break converts MARC to mnemonic text, either for one file or through BatchProcess
            // for several.
            if (sOperation == "break")
			{
				DateTime dtStart = DateTime.Now;
                // Single-file path; the mode is remapped before the call because ReadMarc uses a
                // different numbering.
                if (blnBatchProcess == false)
                {
                    // Remap for ReadMarc: utf8 (4) stays 4, marc8 (3) becomes 5, and default or
                    // raw (1 or 2) becomes 1, so -raw has no effect on break.
                    switch (iMarcMaker)
                    {
                        case 4:
                            iMarcMaker = 4;
                            break;
                        case 3:
                            iMarcMaker = 5;
                            break;
                        default:
                            iMarcMaker = 1;
                            break;
                            
                    }
                    // ReadMarc gets source and destination by ref and returns the record count,
                    // reporting failure through iError.
                    iCount = oMnemonic.ReadMarc(ref sSource, ref sDest, out iError, iMarcMaker);

					DateTime dtEnd = DateTime.Now;
                    // A positive error number takes priority over the count, and the hint about
                    // -pd is printed with it.
                    if (iError > 0)
                    {
                        Console.WriteLine("An error occurred during the breaking process.\nError Number: " + iError.ToString());
                        Console.WriteLine("You can use the -pd switch to force output of malformed data");
                    }
                    else
                    {
                        TimeSpan tsTime = dtEnd.Subtract(dtStart);
                        // Any text the engine collected in COMOutput is printed before the
                        // summary.
                        if (oMnemonic.COMOutput != "")
                        {
                            Console.WriteLine(oMnemonic.COMOutput);
                        }
                        // A zero count with no error number is still treated as a failure and
                        // printed with the same -pd hint.
                        if (iCount > 0)
                            Console.WriteLine(iCount + " records have been processed in " + tsTime.TotalSeconds.ToString("0.000000")  + " seconds.");
                        else
                            Console.WriteLine("An error has occurred while processing your file.\nYou can use the -pd switch to force output of malformed data");
                    }
                }
                else
                {
                    // In batch mode the engine gets the source and destination as given, and the
                    // character mode is not passed; the return value counts generated files.
                    iCount = oMnemonic.BatchProcess(ref sSource, ref sDest, mengine60.mengine60.BATCH_FUNCTIONS.Break, out iError, false);

                    DateTime dtEnd = DateTime.Now;
                           
                    // Batch success is judged only by a positive file count; iError is printed
                    // only in the failure message.
                    if (iCount > 0)
                    {
                        TimeSpan tsTime = dtEnd.Subtract(dtStart);
                        if (oMnemonic.COMOutput != "")
                        {
                            Console.WriteLine(oMnemonic.COMOutput);
                        }
                        Console.WriteLine(iCount + " files have been generated in " + tsTime.TotalSeconds.ToString("0.000000" ) + " seconds.");
                       
                    }
                    else
                    {
                        Console.WriteLine("An error occurred during the batch process.\nError Number: " + iError.ToString());
                        Console.WriteLine("You can use the -pd switch to force output of malformed data");
                    }

                }
			}
            else if (sOperation == "marcxml")
			{
                // marcxml is handled by ReadMARCXML with a fixed true flag; its batch form uses
                // the MARCXML batch function.
                DateTime dtStart = DateTime.Now;
                if (blnBatchProcess == false)
                {
                    // The character mode is not passed to this call, so -raw, -utf8 and -marc8 do
                    // not change marcxml.
                    iCount = oMnemonic.ReadMARCXML(ref sSource, ref sDest, true, out iError);

                    DateTime dtEnd = DateTime.Now;
                    if (iError > 0)
                    {
                        Console.WriteLine("An error occurred during the breaking process.\nError Number: " + iError.ToString());
                    }
                    else
                    {
                        TimeSpan tsTime = dtEnd.Subtract(dtStart);
                        if (oMnemonic.COMOutput != "")
                        {
                            Console.WriteLine(oMnemonic.COMOutput);
                        }
                        Console.WriteLine(iCount + " records have been processed in " + tsTime.TotalSeconds.ToString("0.000000") + " seconds.");
                    }
                }
                else
                {
                    // The same batch entry point as break, chosen by the MARCXML function value.
                    iCount = oMnemonic.BatchProcess(ref sSource, ref sDest, mengine60.mengine60.BATCH_FUNCTIONS.MARCXML, out iError, false);

                    DateTime dtEnd = DateTime.Now;

                    if (iCount > 0)
                    {
                        TimeSpan tsTime = dtEnd.Subtract(dtStart);
                        Console.WriteLine(iCount + " files have been generated in " + tsTime.TotalSeconds.ToString("0.000000") + " seconds.");
                    }
                    else
                    {
                        Console.WriteLine("An error occurred during the batch process.\nError Number: " + iError.ToString());
                    }
                }
			}
            else if (sOperation == "xmlmarc")
            {
                // xmlmarc converts MARCXML to MARC using the stylesheet from -mxslt.
                DateTime dtStart = DateTime.Now;
                if (blnBatchProcess == false)
                {
                    // Remap used by the XML and make engines: utf8 (4) becomes 2, marc8 (3) stays
                    // 3, and default or raw becomes 1. This is a different numbering from the
                    // break branch.
                    switch (iMarcMaker)
                    {
                        case 4:
                            iMarcMaker = 2;
                            break;
                        case 3:
                            iMarcMaker = 3;
                            break;
                        default:
                            iMarcMaker = 1;
                            break;

                    }
                    // sXSLT is empty unless -mxslt was given; the false argument is fixed for this
                    // call.
                    iCount = oMnemonic.ReadMARCXMLtoMARC(ref sSource, ref sDest, ref sXSLT, false, out iError, iMarcMaker);

                    DateTime dtEnd = DateTime.Now;
                    if (iError > 0)
                    {
                        Console.WriteLine("An error occurred during the breaking process.\nError Number: " + iError.ToString());
                    }
                    else
                    {
                        TimeSpan tsTime = dtEnd.Subtract(dtStart);
                        Console.WriteLine(iCount + " records have been processed in " + tsTime.TotalSeconds.ToString("0.000000") + " seconds.");
                    }
                }
                else
                {
                    // This overload also takes the stylesheet; the mode was not remapped in batch,
                    // because the switch above runs only in single-file mode.
                    iCount = oMnemonic.BatchProcess(ref sSource, ref sDest, ref sXSLT, mengine60.mengine60.BATCH_FUNCTIONS.MARCXML, out iError, false);

                    DateTime dtEnd = DateTime.Now;

                    if (iCount > 0)
                    {
                        TimeSpan tsTime = dtEnd.Subtract(dtStart);
                        Console.WriteLine(iCount + " files have been generated in " + tsTime.TotalSeconds.ToString("0.000000") + " seconds.");
                    }
                    else
                    {
                        Console.WriteLine("An error occurred during the batch process.\nError Number: " + iError.ToString());
                    }
                }
            }
            else if (sOperation == "xml")
            {
                // xml transforms XML with the -xslt stylesheet; it has no batch form and ignores
                // the character mode.
                DateTime dtStart = DateTime.Now;
                iCount = oMnemonic.ReadXMLtoXML(ref sSource, ref sDest, ref sXMLXSLT, out iError);

                DateTime dtEnd = DateTime.Now;
                // Only the error number decides success here; a zero count with no error still
                // prints a success line.
                if (iError > 0)
                {
                    Console.WriteLine("An error occurred during the breaking process.\nError Number: " + iError.ToString());
                }
                else
                {
                    TimeSpan tsTime = dtEnd.Subtract(dtStart);
                    Console.WriteLine(iCount + " records have been processed in " + tsTime.TotalSeconds.ToString("0.000000") + " seconds.");
                }
            }
            else if (sOperation == "marctoxml")
            {
                // marctoxml converts MARC to XML with the -xslt stylesheet.
                DateTime dtStart = DateTime.Now;
                switch (iMarcMaker)
                {
                    case 4:
                        iMarcMaker = 2;
                        break;
                    case 3:
                        iMarcMaker = 3;
                        break;
                    default:
                        iMarcMaker = 1;
                        break;
                }
                
                // In batch mode sSource must be a directory and sDest a semicolon-separated list
                // of extensions; output goes to a processed_files subfolder of the source.
                if (blnBatchProcess == true)
                {
                    iCount = 0;
                    string sFile = "";
                    iError = 0;

                    //Start instructions:
                    //source is the directory
                    //dest is a list of file extentsions
                    if (Directory.Exists(sSource) == false)
                    {
                        iCount = -1;
                    }
                    // A trailing separator is added before building paths, so "C:\in" and "C:\in\"
                    // both give "C:\in\processed_files".
                    string dirsep = System.IO.Path.DirectorySeparatorChar.ToString();
                    try
                    {
                        if (sSource.EndsWith(dirsep) == false)
                        {
                            sSource = sSource + dirsep;
                        }
                        // CreateDirectory does nothing if the folder already exists, so earlier
                        // output in it is kept and files with the same names are overwritten.
                        Directory.CreateDirectory(sSource + "processed_files");
                    }
                    catch (Exception e)
                    {
                        iCount = -1;
                        // Any failure creating the folder, including a missing source directory,
                        // prints the exception and ends the program.
                        System.Console.WriteLine(e.ToString());
                        return;
                    }

                    // An empty destination splits into one empty string, which the first check
                    // below treats as selecting every file.
                    string[] sExtensions = sDest.Split(";".ToCharArray());

                    // GetFiles lists only the top level of the directory, so subfolders, including
                    // processed_files, are not searched.
                    foreach (string sPath in Directory.GetFiles(sSource))
                    {
                        sFile = "";
                        // Every file is selected when no extensions were given; otherwise only
                        // files matching at least one listed extension are.
                        if (sExtensions.Length == 1 && sExtensions[0] == "")
                        {
                            sFile = sPath;
                        }
                        if (sFile.Length == 0)
                        {
                            foreach (string sExtension in sExtensions)
                            {
                                // The match is a case-insensitive suffix test, so ".MRC" matches
                                // a.mrc, and an entry without a dot such as "mrc" also matches any
                                // name ending in those letters.
                                if (sPath.ToLower().EndsWith(sExtension.ToLower()) == true)
                                {
                                    sFile = sPath;
                                    break;
                                }
                            }
                        }
                        
                        string sDestination = "";

                        if (sFile != "")
                        {
                            // For example, C:\in\a.mrc becomes C:\in\processed_files\a.xml; two
                            // inputs with the same base name but different extensions write to the
                            // same output.
                            sDestination = sSource + "processed_files" + dirsep + System.IO.Path.GetFileNameWithoutExtension(sPath) + ".xml";
                            // Counts from every file are added up, while iError is overwritten
                            // each time, so the check below sees only the last file's error
                            // number.
                            iCount = iCount + oMnemonic.ReadMARCtoXML(ref sFile, ref sDestination, ref sXMLXSLT, false, out iError);
                        }
                    }
                }
                else
                {
                    // In single-file mode source and destination are used as given, with the -xslt
                    // stylesheet.
                    iCount = oMnemonic.ReadMARCtoXML(ref sSource, ref sDest, ref sXMLXSLT, false, out iError);
                }
                DateTime dtEnd = DateTime.Now;
                // Both modes share this report; in batch mode the count is the total over all
                // processed files.
                if (iError > 0)
                {
                    Console.WriteLine("An error occurred during the breaking process.\nError Number: " + iError.ToString());
                }
                else
                {
                    TimeSpan tsTime = dtEnd.Subtract(dtStart);
                    Console.WriteLine(iCount + " records have been processed in " + tsTime.TotalSeconds.ToString("0.000000") + " seconds.");
                }
            }
            else if (sOperation == "xmltomarc")
            {
                // xmltomarc reverses marctoxml, adding the rules file and the remapped character
                // mode to each call.
                string sFile = "";
                DateTime dtStart = DateTime.Now;
                switch (iMarcMaker)
                {
                    case 4:
                        iMarcMaker = 2;
                        break;
                    case 3:
                        iMarcMaker = 3;
                        break;
                    default:
                        iMarcMaker = 1;
                        break;
                }

                if (blnBatchProcess == true)
                {
                    iCount = 0;
                    // As in marctoxml, batch mode reads sDest as extensions; an empty value
                    // selects every file.
                    string[] sExtensions = sDest.Split(";".ToCharArray());
                    iError = 0;
                    // Unlike marctoxml, a missing source directory ends the program here without
                    // any message.
                    if (Directory.Exists(sSource) == false)
                    {
                        iCount = -1;
                        return;
                    }
                    string dirsep = System.IO.Path.DirectorySeparatorChar.ToString();
                    try
                    {
                        if (sSource.EndsWith(dirsep) == false)
                        {
                            sSource = sSource + dirsep;
                        }
                        Directory.CreateDirectory(sSource + "processed_files");
                    }
                    catch (Exception e)
                    {
                        iCount = -1;
                        System.Console.WriteLine(e.ToString());
                        return;
                    }


                    // File selection and path building follow the marctoxml batch loop, but each
                    // output name gets a .mrc extension.
                    foreach (string sPath in Directory.GetFiles(sSource))
                    {
                        sFile = "";
                        if (sExtensions.Length == 1 && sExtensions[0] == "")
                        {
                            sFile = sPath;
                        }
                        if (sFile.Length == 0)
                        {
                            foreach (string sExtension in sExtensions)
                            {
                                if (sPath.ToLower().EndsWith(sExtension.ToLower()) == true)
                                {
                                    sFile = sPath;
                                    break;
                                }
                            }
                        }
                        if (sFile != "")
                        {
                            // Example: C:\in\rec.xml becomes C:\in\processed_files\rec.mrc.
                            string sDestination = sSource + "processed_files" + dirsep + System.IO.Path.GetFileNameWithoutExtension(sPath) + ".mrc";
                            // Each call receives the same stylesheet, rules file and mode; counts
                            // are added up and only the last error number is kept.
                            iCount = iCount + oMnemonic.ReadXMLtoMARC(ref sFile, ref sDestination, ref sXMLXSLT, ref sRules, false, out iError, iMarcMaker);
                        }
                    }
                }
                else
                {
                   // In single-file mode the same arguments are used with the paths as given.
                   iCount = oMnemonic.ReadXMLtoMARC(ref sSource, ref sDest, ref sXMLXSLT, ref sRules, false, out iError, iMarcMaker);
                }

                DateTime dtEnd = DateTime.Now;
                if (iError > 0)
                {
                    Console.WriteLine("An error occurred during the breaking process.\nError Number: " + iError.ToString());
                }
                else
                {
                    TimeSpan tsTime = dtEnd.Subtract(dtStart);
                    Console.WriteLine(iCount + " records have been processed in " + tsTime.TotalSeconds.ToString("0.000000") + " seconds.");
                }
            }
            else if (sOperation == "make")
            {
				// make compiles mnemonic text back into MARC, mirroring break.
				DateTime dtStart = DateTime.Now;
                if (blnBatchProcess == false)
                {
                    // Uses the XML-engine numbering (4→2, 3→3, else 1), not the break numbering,
                    // although ReadMnemonic is the counterpart of ReadMarc.
                    switch (iMarcMaker)
                    {
                        case 4:
                            iMarcMaker = 2;
                            break;
                        case 3:
                            iMarcMaker = 3;
                            break;
                        default:
                            iMarcMaker = 1;
                            break;

                    }
					// Any error number above zero is reported; otherwise the returned count is
					// printed as records processed.
					iCount = oMnemonic.ReadMnemonic(ref sSource, ref sDest, out iError, iMarcMaker);

					DateTime dtEnd = DateTime.Now;
                    if (iError > 0)
                    {
                        Console.WriteLine("An error occurred during the breaking process.\nError Number: " + iError.ToString());
                    }
                    else
                    {
                        TimeSpan tsTime = dtEnd.Subtract(dtStart);
                        Console.WriteLine(iCount + " records have been processed in " + tsTime.TotalSeconds.ToString("0.000000" ) + " seconds.");
                    }
                }
                else
                {
                    // The batch form uses the Make batch function and, like break, does not pass
                    // the character mode.
                    iCount = oMnemonic.BatchProcess(ref sSource, ref sDest, mengine60.mengine60.BATCH_FUNCTIONS.Make, out iError, false);

                    DateTime dtEnd = DateTime.Now;

                    if (iCount > 0)
                    {
                        TimeSpan tsTime = dtEnd.Subtract(dtStart);
                        Console.WriteLine(iCount + " files have been generated in " + tsTime.TotalSeconds.ToString("0.000000") + " seconds.");

                    }
                    else
                    {
                        Console.WriteLine("An error occurred during the batch process.\nError Number: " + iError.ToString());
                    }
                }
			}
			else if (sOperation == "split")
			{
				// split breaks sSource into several files under sDest, iRecs records per file.
				DateTime dtStart = DateTime.Now;
				Console.WriteLine("Source: " + sSource + "\nDest: " + sDest + "\nrecords: " + iRecs.ToString());
				// The returned count is the only result; there is no error number and no failure
				// message for this branch.
				iCount = oMnemonic.Split_MARCFile(ref sSource, ref sDest, iRecs);
					
				DateTime dtEnd = DateTime.Now;
				TimeSpan tsTime = dtEnd.Subtract(dtStart);
				// The + operators run left to right, so iCount + 1 is added as numbers before the
				// text is joined: a return of 4 prints "5 files".
				Console.WriteLine(iCount + 1 + " files have been generated in " + tsTime.TotalSeconds.ToString("0.000000") + " seconds");
			}
			else if (sOperation == "join")
			{
				// join combines the semicolon-separated source files into sDest.
				DateTime dtStart = DateTime.Now;
				//Join MarcFile used "|" as a seperator.
				sSource = sSource.Replace(";", "|");
				// The return value is ignored, so the completion message is printed whether or not
				// the join worked.
				oMnemonic.Join_MARCFile(ref sSource, ref sDest);

				DateTime dtEnd = DateTime.Now;
				TimeSpan tsTime = dtEnd.Subtract(dtStart);
                Console.WriteLine("Files have been joined in " + tsTime.TotalSeconds.ToString("0.000000") + " seconds");
			}
            else if (sOperation == "task")
			{
                // task runs MarcEdit.exe from the application folder with the task file, source,
                // destination and a temporary log path, waits for it to finish, then prints and
                // deletes the log.
                DateTime dtStart = DateTime.Now;
                ProcessStartInfo start1 = new ProcessStartInfo();
                // GetTempFileName creates an empty file, so the File.Exists check below is true
                // even if the child process writes nothing to the log.
                string sLogFile = System.IO.Path.GetTempFileName();
                // For example, task t.txt, source in.mrc and destination out.mrc give: /task
                // "t.txt" "in.mrc" "out.mrc" "<temp log path>".
                start1.Arguments = "/task " + QuoteArgument(sTask) + " " + QuoteArgument(sSource) + " " + QuoteArgument(sDest) + " " + QuoteArgument(sLogFile);
                start1.FileName = AppPath() + "MarcEdit.exe";

				System.Console.WriteLine(start1.FileName);
				System.Console.WriteLine(start1.Arguments);

                // With shell execution off, FileName must point to the executable itself; it is
                // looked up next to this program through AppPath.
                start1.UseShellExecute = false;
                Process cmd1 = new Process();
                cmd1.StartInfo = start1;
                cmd1.Start();

				// Blocks until the child process exits, so the log is read only after it is
				// complete.
				cmd1.WaitForExit();
				if (System.IO.File.Exists(sLogFile) == true)
				{
					StreamReader oRead = new StreamReader(sLogFile);
					Console.WriteLine(oRead.ReadToEnd());
                    oRead.Close();
                    try
                    {
                        // A failed delete is ignored, which leaves the temporary log in place.
                        System.IO.File.Delete(sLogFile);
                    }
                    catch
                    {
                        
                    }
				}
			}

            else if (sOperation == "validate")
            {
                // validate has two modes: with a rules file it copies a tag-validation report to
                // sDest, and without one it checks structure and prints the result.
                if (File.Exists(sSource) == false)
                {
                    System.Console.WriteLine("Source File does not exist...Stopping.");
                    return;
                }
                // Runs only when -rules gave a path that does not exist; an empty sRules goes to
                // structure checking instead.
                if (sRules != "" && File.Exists(sRules) == false)
                {
                    System.Console.WriteLine("Rules file cannot be left blank....Stopping.");
                    return;
                }

                if (sRules != "")
                {
                    // Tells the validator whether the source is binary MARC or mnemonic text.
                    bool blnMarcData = IsMARC(sSource);
                    marcvalidator.Validator objValidator = new marcvalidator.Validator();
                    int iCount1 = 0;
                    // Validate_Tags returns a report file path; iCount1 is filled but not printed.
                    string error = objValidator.Validate_Tags(sRules, sSource, blnMarcData, out iCount1);
                    // When the returned path is not an existing file, nothing is printed and the
                    // branch falls through to the final newline.
                    if (File.Exists(error) == true)
                    {
                        try
                        {
                            // The report overwrites sDest; a copy failure prints the stop message
                            // instead.
                            File.Copy(error, sDest, true);
                            System.Console.WriteLine("Validation has been completed.  Report has been saved to: " + sDest);
                        }
                        catch
                        {
                            System.Console.WriteLine("Validation could not be completed...stopping.");
                        }
                        return;
                    }
                }
                else
                {
                    bool blnMarcData = IsMARC(sSource);

                    // Binary MARC goes to CheckFile, while mnemonic text goes through
                    // ReadMnemonicFile.
                    if (blnMarcData == true)
                    {
                        marcvalidator.Validator oValidator = new marcvalidator.Validator();
                        // CheckFile returns an array of paths: element 0 is the report to print,
                        // and with three elements, element 1 is the error file and element 2 the
                        // cleaned file.
                        string[] sFile = oValidator.CheckFile(sSource, blnCleanFile);

                        // Prints the array's element count before anything else.
                        System.Console.WriteLine(sFile.Length);
                        if (File.Exists(sFile[0]) == true)
                        {
                            // Three elements means cleaning ran and produced separate files; their
                            // paths are printed before the report.
                            if (sFile.Length == 3)
                            {
                                System.Console.WriteLine("File has been cleaned." + System.Environment.NewLine +
                                "Cleaned File: " + sFile[2] + System.Environment.NewLine +
                                "Error File: " + sFile[1] + System.Environment.NewLine +
                                System.Environment.NewLine);
                            }

                            //read back file
                            StreamReader oSR = new StreamReader(sFile[0], System.Text.Encoding.GetEncoding(1252), false);
                            Console.WriteLine(oSR.ReadToEnd());
                            oSR.Close();
                        }
                    }
                    else
                    {
                        ReadMnemonicFile(sSource, blnCleanFile);
                    }
                }
            }
            else if (sOperation == "character")
            {
                // character converts a file's character set by breaking it to mnemonic and
                // compiling it again, using a temporary file as the middle step.
                int iError1 = 0;
                string sTemp = System.IO.Path.GetTempFileName();
                // The check compares path strings exactly, so two different spellings of the same
                // file are not caught.
                if (sSource == sDest)
                {
                    System.Console.WriteLine("The Source file and Destination file cannot be identical.");
                    return;
                }
                
                // For MARC input the file is broken into sTemp and then compiled from sTemp into
                // sDest; iMarcMaker is passed as parsed, without the remapping the break and make
                // branches do.
                if (IsMARC(sSource) == true)
                {
                    iCount = oMnemonic.ReadMarc(ref sSource, ref sTemp, out iError1, iMarcMaker);
                    if (iCount > 0)
                    {
                        // The compile step uses the overload without a mode.
                        iCount = oMnemonic.ReadMnemonic(ref sTemp, ref sDest, out iError1);
                        if (iCount > 0)
                        {
                            Console.WriteLine("Records have been processed.");
                        }
                        else
                        {
                            Console.WriteLine("Error processing data files.");
                        }
                    }
                    else
                    {
                        Console.WriteLine("Error processing data files.");
                    }
                }
                else
                {
                    // Mnemonic input is compiled straight into sDest with the parsed mode.
                    iCount = oMnemonic.ReadMnemonic(ref sSource, ref sDest, out iError1, iMarcMaker);
                    if (iCount > 0)
                    {
                        Console.WriteLine("Records have been processed.");
                    }
                    else
                    {
                        Console.WriteLine("Error processing the data file.");
                    }
                }

            }
            else if (sOperation == "buildlinks")
            {
                //first, check the options and drop them into hashtable.
                string[] sBaseOptions = null;
                if (sOptions != "")
                {
                    // Entries are not trimmed, so "lcid, viaf" gives " viaf", which matches
                    // nothing and is ignored.
                    sBaseOptions = sOptions.Split(",".ToCharArray());
                }
                else
                {
                    System.Console.WriteLine("Usage: cmarcedit.exe -s [source] -d [dest] -buildlinks -options [options]\n" +
                        "You must define linking options.  Type -help for linking option values.");
                    System.Console.WriteLine("\n");
                    return;
                }
                // Keys hold true flags, plus the OCLCFIELD and VIAFINDEX values; unknown options
                // leave it unchanged.
                Hashtable oBaseOptions = new Hashtable();

                foreach (string sOption in sBaseOptions)
                {
                    // Exact keywords set their flag and go straight to the next option, so the
                    // prefix checks below see only entries with extra text.
                    switch (sOption)
                    {
                        case "lcid":
                            oBaseOptions["LCID"] = true;
                            continue;
                        case "autodetect":
                            oBaseOptions["AUTOSUBJECT"] = true;
                            continue;
                        case "oclcworkid":
                            oBaseOptions["OCLCWORKID"] = true;
                            // A bare oclcworkid defaults the field to 001.
                            oBaseOptions["OCLCFIELD"] = "001";
                            continue;
                        case "3xx":
                            oBaseOptions["F3xx"] = true;
                            continue;
                    }
                    // Example: "oclcworkid:035" sets OCLCFIELD to "035".
                    if (sOption.StartsWith("oclcworkid") == true)
                    {
                        oBaseOptions["OCLCWORKID"] = true;
                        
                        oBaseOptions["OCLCFIELD"] = sOption.Split(":".ToCharArray())[1];
                    }
                    // "viaf:all" stores an empty index, "viaf:bnf" stores "bnf", and plain "viaf"
                    // stores the KnownValues LC NACO constant.
                    if (sOption.StartsWith("viaf") == true)
                    {
                        oBaseOptions["VIAF"] = true;
                        if (sOption.IndexOf(":") > -1)
                        {
                            string sIndex = sOption.Split(":".ToCharArray())[1];
                            if (sIndex == "all")
                                oBaseOptions["VIAFINDEX"] = "";
                            else
                                oBaseOptions["VIAFINDEX"] = sIndex;
                        }
                        else
                        {
                            oBaseOptions["VIAFINDEX"] = melinked_data.KnownValues.VIAF_INDEX_LC_NACO;
                        }
                    }
                }

                // A separate engine instance is used here, so switches applied to oMnemonic, such
                // as -pd, do not affect these conversions.
                mengine60.mengine60 objMnemonic = new mengine60.mengine60();
                // The destination is checked first, then the source text, then that the source
                // file exists; each failure prints a message and ends the program.
                if (sDest.Trim().Length == 0)
                {
                    System.Console.WriteLine("Save File cannot be left blank.");
                    System.Console.WriteLine("\n");
                    return;
                }
                if (sSource.Trim().Length == 0)
                {
                    System.Console.WriteLine("Source file cannot be left blank.");
                    System.Console.WriteLine("\n");
                    return;
                }

                if (File.Exists(sSource) == false)
                {
                    System.Console.WriteLine("Source file doesn't appear to exist.");
                    System.Console.WriteLine("\n");
                    return;
                }
                // Linked output goes directly to the destination unless the source is MARC, in
                // which case it goes to a temporary file first.
                string strResultFile = sDest;

                bool blnMarcData = false;
                
                // MARC input is broken into a temporary mnemonic file with mode 4 so BuildLinks
                // always works on mnemonic text.
                if (IsMARC(sSource))
                {
                    blnMarcData = true;
                    string strTemp = System.IO.Path.GetTempFileName();
                    strResultFile = System.IO.Path.GetTempFileName();
                    int iError1 = 0;
                    iCount = objMnemonic.ReadMarc(ref sSource, ref strTemp, out iError1, 4);
                    if (iCount > 0)
                    {
                        // The source is replaced only when records were broken; with a zero count
                        // the original MARC path is still passed on.
                        sSource = strTemp;
                    }
                }

                //refresh the config
                try
                {
                    if (File.Exists(ConfigDataPath() + "linked_data_profile.xml") == false)
                    {
                        if (File.Exists(ShadowPath() + "configs" + System.IO.Path.DirectorySeparatorChar + "linked_data_profile.xml") == true)
                        {
                            System.IO.File.Copy(ShadowPath() + "configs" + System.IO.Path.DirectorySeparatorChar + "linked_data_profile.xml",
                            ConfigDataPath() + "linked_data_profile.xml", true);
                        }
                    }
                    else
                    {
                        long fNew = new System.IO.FileInfo(ConfigDataPath() + "linked_data_profile.xml").Length;
                        if (fNew != new System.IO.FileInfo(ShadowPath() + "configs" + System.IO.Path.DirectorySeparatorChar + "linked_data_profile.xml").Length)
                        {
                            System.IO.File.Copy(ShadowPath() + "configs" + System.IO.Path.DirectorySeparatorChar + "linked_data_profile.xml",
                            ConfigDataPath() + "linked_data_profile.xml", true);
                        }
                    }
                }
                catch
                {

                }
                // Reset before subscribing so progress numbering starts at 1 for this run.
                RecordCount = 0;
                meedit60.meedit60 objE = new meedit60.meedit60();
                objE.UpdateStatus += new meedit60.ProcessedRecord(objE_UpdateStatus);

                // BuildLinks returns the path it wrote, or an empty string on failure, in which
                // case nothing is converted back.
                strResultFile = objE.BuildLinks(sSource, strResultFile, oBaseOptions);
                if (strResultFile == "")
                {
                    System.Console.WriteLine("Linked data process could not be completed..No changes were made.");
                    System.Console.WriteLine("\n");
                    return;
                }
                // For MARC input, a destination not ending in .mrk is compiled back to MARC; a
                // .mrk destination receives the mnemonic result as is, and the temporary copy is
                // removed.
                if (blnMarcData == true)
                {
                    if (sDest.ToLower().EndsWith(".mrk") == false)
                    {
                        int iError1 = 0; 
                        iCount = objMnemonic.ReadMnemonic(ref strResultFile, ref sDest, out iError1);
                    }
                    else
                    {
                        try
                        {
                            System.IO.File.Copy(strResultFile, sDest, true);
                            System.IO.File.Delete(strResultFile);
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    // For mnemonic input with a .mrc destination, BuildLinks has written mnemonic
                    // text to sDest; it is copied to a temporary file and compiled back over
                    // sDest.
                    if (sDest.ToLower().EndsWith(".mrc") == true)
                    {
                        strResultFile = System.IO.Path.GetTempFileName();
                        System.IO.File.Copy(sDest, strResultFile, true);
                        int iError1 = 0;
                        iCount = objMnemonic.ReadMnemonic(ref strResultFile, ref sDest, out iError1);
                        try
                        {
                            System.IO.File.Delete(strResultFile);
                        }
                        catch
                        {
                            
                        }
                    }
                }
                Console.WriteLine("Linked Data Process has been completed.");
            }
			else
			{
				// Reached when no operation switch was given, or with an operation name no branch
				// handles.
				Console.WriteLine("Error: Couldn't discern break type.\n\n");
			}
			Console.Write("\n");
		}

        /// <summary>
        /// Returns the folder of the running assembly with a trailing separator; the CodeBase URI
        /// is converted to a local path first, so a file URL becomes an ordinary path.
        /// </summary>
        private static string AppPath()
        {
            string sAppPath = Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath);

            if (sAppPath.EndsWith(Path.DirectorySeparatorChar.ToString()) == false)
            {
                sAppPath = sAppPath + Path.DirectorySeparatorChar;
            }
            return sAppPath;
        }

        /// <summary>
        /// User config folder: the user data folder plus configs and a separator.
        /// </summary>
        private static string ConfigDataPath()
        {
            return UserDataPath() + "configs" + System.IO.Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Folder holding the bundled copies that buildlinks uses to refresh the user config.
        /// </summary>
        private static string ShadowPath()
        {
            return AppPath() + "shadow" + System.IO.Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Per-user data folder under ApplicationData; when it does not exist on disk, the shadow
        /// folder beside the application is returned instead, so the result is never a missing
        /// directory.
        /// </summary>
        private static string UserDataPath()
        {
            string sAppPath = "";
            sAppPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);

            if (sAppPath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) == false)
            {
                sAppPath = sAppPath + System.IO.Path.DirectorySeparatorChar + "marcedit" + System.IO.Path.DirectorySeparatorChar;
            }

            if (Directory.Exists(sAppPath) == false)
            {
                sAppPath = AppPath() + "shadow" + System.IO.Path.DirectorySeparatorChar;
            }
            return sAppPath;
        }

        /// <summary>
        /// Validates a mnemonic file and prints the log when it is small, or moves a large log into
        /// the user data folder and prints where it went.
        /// </summary>
        private static void ReadMnemonicFile(String sSource, bool blnCleanFile = false)
        {
            if (File.Exists(sSource) == false)
                Console.WriteLine("Unable to check file.");
            else
            {
                string error = "";
                marcvalidator.Validator oValidate = new marcvalidator.Validator();
                // ValidateMnemonic returns the path of the log it wrote; FileInfo below reads that
                // file's size.
                error = oValidate.ValidateMnemonic(sSource, blnCleanFile);
                string sCleanedMessage = "";
                if (blnCleanFile == true)
                {
                    // Only names the cleaned and error files derived from the source path, for
                    // example x.mrk_clean_rev.mrk and x.mrk_errors_rev.mrk; it does not check that
                    // they exist.
                    sCleanedMessage = "File has been cleaned." + System.Environment.NewLine +
                                "Cleaned File: " + sSource + "_clean_rev.mrk" + System.Environment.NewLine +
                                "Error File: " + sSource + "_errors_rev.mrk" + System.Environment.NewLine +
                                System.Environment.NewLine;
                }
                FileInfo fInfo = new FileInfo(error);
                // Logs over 10260 bytes are not printed to the console; only their size and
                // location are.
                if (fInfo.Length > 10260)
                {
                    // The name includes the current millisecond (0 to 999), so two runs can
                    // produce the same name; the existing-file case below handles that.
                    string sFileName = UserDataPath() + @"valiatorlog" + System.DateTime.Now.Millisecond.ToString() + ".log";
                    
                    if (File.Exists(sFileName) == true)
                    {
                        try
                        {
                            // An older log with the same name is deleted so the move can take its
                            // name.
                            System.IO.File.Delete(sFileName);
                            System.IO.File.Move(error, sFileName);
                            Console.WriteLine(sCleanedMessage + "Log file generated is " + fInfo.Length.ToString() +
                        "\nLog file can be found at: " + sFileName);
                        }
                        catch
                        {
                            // If the delete or move fails, the log stays where the validator wrote
                            // it and that path is printed.
                            Console.WriteLine(sCleanedMessage + "Log file generated is " + fInfo.Length.ToString() +
                        "\nLog file can be found at: " + error);

                        }
                    }
                    else
                    {
                        try
                        {
                            System.IO.File.Move(error, sFileName);
                            Console.WriteLine(sCleanedMessage + "Log file generated is " + fInfo.Length.ToString() +
                        "\nLog file can be found at: " + sFileName);
                        }
                        catch
                        {
                            Console.WriteLine(sCleanedMessage + "Log file generated is " + fInfo.Length.ToString() +
                        "\nLog file can be found at: " + error);
                        }
                    }
                }
                else
                {
                    string sContents = "";

                    // Small logs are read as code page 1252 and printed after any cleaning
                    // message.
                    StreamReader oSR = new StreamReader(error, System.Text.Encoding.GetEncoding(1252), false);
                    sContents = oSR.ReadToEnd();
                    oSR.Close();
                    Console.WriteLine(sCleanedMessage + sContents);
                }
            }
        }

        /// <summary>
        /// Handles meedit60's per-record status event during BuildLinks, counting records from 1
        /// and printing one progress line each.
        /// </summary>
        private static void objE_UpdateStatus(object sender, EventArgs e)
        {
            RecordCount = RecordCount + 1;
            Console.WriteLine("Processing Record #: " + RecordCount.ToString() + "...Please Wait.");
        }
	}
}
