/*
 * Picks between batch commands and a viewer window by argument count. With two or more arguments,
 * the first selects a command and the rest are handed to a new MainWindow, whose matching method
 * does the work. Each handler catches TextPetException and prints its message to the console. An
 * unrecognised command prints usage, and zero or one argument opens a TAViewer instead.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace TextPet
{
	static class Program
	{

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// A single argument, such as one file path, still opens the viewer; only two or more
			// switch to batch mode.
			if (args.Count() > 1)
			{
				RunCMD(args);
			}
			else
			{
				RunGUI(args);
			}

		}

		/// <summary>
		/// Runs command line version
		/// </summary>
		static void RunCMD(string[] args)
		{
			// Upper-casing makes the flags case-insensitive, so "-d" matches "-D".
			var commandType = args[0].ToUpper();
			// The flag is dropped so each handler sees only its operands; for example "-S rom out
			// code" leaves three.
			args = args.Skip(1).ToArray();

			switch (commandType)
			{
				case "-D":
					BulkDecompile(args);
					break;
				case "-S":
					TextArchiveSearch(args);
					break;
				case "-C":
					BulkCompile(args);
					break;
				case "-E":
					BulkExtract(args);
					break;
				case "-I":
					BulkInsert(args);
					break;
				default:
					PrintUsage();
					break;
			}
		}
		/// <summary>
		/// Decompress TextArchive from an offset
		/// </summary>
		static void BulkDecompile(string[] args)
		{
			try
			{
				// MainWindow is built only to reach its batch methods. Exceptions other than
				// TextPetException are not caught here.
				var mw = new MainWindow();
				mw.BulkDecompile(args);
			}
			catch (TextPetException e)
			{
				Console.WriteLine(e.Message);
			}
		}
		/// <summary>
		/// Search ROM for TextArchives and save offsets in a file
		/// </summary>
		static void TextArchiveSearch(string[] args)
		{
			try
			{
				var mw = new MainWindow();
				mw.TextArchiveSearch(args);
			}
			catch (TextPetException e)
			{
				Console.WriteLine(e.Message);
			}
		}
		/// <summary>
		/// Encode TextArchives from a folder and save files in a ROM
		/// </summary>
		static void BulkCompile(string[] args)
		{
			try
			{
				var mw = new MainWindow();
				mw.BulkCompile(args);
			}
			catch (TextPetException e)
			{
				Console.WriteLine(e.Message);
			}
		}

		/// <summary>
		/// Extract text from a bunch of TextArchives
		/// </summary>
		static void BulkExtract(string[] args)
		{
			try
			{
				var mw = new MainWindow();
				mw.BulkExtract(args);
			}
			catch (TextPetException e)
			{
				Console.WriteLine(e.Message);
			}
		}

		/// <summary>
		/// Insert text from a folder based upon assigned ID
		/// </summary>
		static void BulkInsert(string[] args)
		{
			try
			{
				var mw = new MainWindow();
				mw.BulkInsert(args);
			}
			catch (TextPetException e)
			{
				Console.WriteLine(e.Message);
			}
		}

		/// <summary>
		/// The bracketed operands in these lines are the optional ones.
		/// </summary>
		static void PrintUsage()
		{
			Console.WriteLine("TextPet Lite v1.0 - Rockman EXE 4.5 Real Operation");
			Console.WriteLine();
			Console.WriteLine("COMMANDS: Some of these probably don't work correctly.");
			Console.WriteLine("BulkDecompress:    -D RomLocation OffsetSource TableFile GameCode [OutputFolder]");
			Console.WriteLine("TextArchiveSearch: -S RomLocation OffsetOutput GameCode");
			Console.WriteLine("BulkCompile:       -C RomLocation TableFile GameCode InputFolder [OutputRom]");
			Console.WriteLine("BulkExtract:       -E RomLocation OffsetSource GameCode [OutputFolder]");
			Console.WriteLine("BulkInsert:        -I RomLocation InputFolder [OutputRom]");
			Console.WriteLine("NOTE: OffsetSource can be a direct offset such as 0x123456 or a text file containing offsets.");
			Console.WriteLine();
			Console.WriteLine("I got 99 problems but a script compiler ain't one.");
		}

		static void RunGUI(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			// The viewer receives the raw arguments, which may be empty or hold one value.
			Application.Run(new TAViewer(args));
		}

		
	}

	/// <summary>
	/// Its message is the text the command handlers print on failure.
	/// </summary>
	public class TextPetException : Exception
	{
		public TextPetException() : base() { }
		public TextPetException(string Message) : base(Message) { }
	}
}
