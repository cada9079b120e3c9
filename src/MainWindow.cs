// Batch jobs, and the rules TAViewer shares.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace TextPet
{
	public class MainWindow
	{
		// Decodes archives to OFFSET.txt
		public void BulkDecompile(string[] args) => Run(() =>
		{
			// The table path is args[2], and index 4 means Dump reads the game code from args[3]
			// and the output folder from args[4]; each script becomes one decoded line of its
			// file.
			var table = Table(args[2]);
			Dump(args, 4, ".txt", (file, scripts) => File.WriteAllLines(file, scripts.Select(s => Decode(s, table))));
		});

		// Lists the offsets of all archives
		public void TextArchiveSearch(string[] args) => Run(() =>
		{
			// Only ROMs whose game code equals args[2] are searched; candidate offsets step by 4.
			var rom = Rom(args[0], args[2]);
			var found = new List<string>();
			for (int offset = 0; offset < rom.Length; offset += 4)
				if (Scripts(rom, offset) is List<byte[]> s)
				{
					found.Add($"0x{offset:X6}");
					// After a hit, the search skips past the archive, rounded up to a multiple of
					// 4, minus the 4 the loop adds back; for example, offset 0x100 with a 10-byte
					// archive gives (0x10A+3)&~3 = 0x10C, set to 0x108, and the next check is at
					// 0x10C.
					offset = (offset + Build(s).Length + 3 & ~3) - 4;
				}
			File.WriteAllLines(args[1], found);
			Console.WriteLine(found.Count + " text archives found.");
		});

		// Encodes each OFFSET.txt into the ROM
		public void BulkCompile(string[] args) => Run(() =>
		{
			var table = Table(args[1]);
			// Index 4 makes Save read the files from args[3] and write to args[4] if it is given,
			// checking the game code in args[2].
			Save(args, 4, args[2], "*.txt", file => Build(File.ReadAllLines(file).Select(l => Encode(l, table)).ToList()));
		});

		// Copies archives to OFFSET.bin
		public void BulkExtract(string[] args) => Run(() => Dump(args, 3, ".bin", (file, scripts) => File.WriteAllBytes(file, Build(scripts))));

		// Writes each OFFSET.bin into the ROM
		public void BulkInsert(string[] args) => Run(() => Save(args, 2, null, "*.bin", File.ReadAllBytes));

		/// <summary>
		/// Any failure other than a TextPetException is rethrown as a TextPetException with only
		/// its message, so callers handle a single exception type.
		/// </summary>
		static void Run(Action job)
		{
			try
			{
				job();
			}
			catch (Exception e) when (!(e is TextPetException))
			{
				throw new TextPetException(e.Message);
			}
		}

		static byte[] Rom(string path, string code)
		{
			var rom = File.ReadAllBytes(path);
			// The four ASCII bytes at 0xAC are compared with the expected code; a null code skips
			// the check.
			if (code != null && Encoding.ASCII.GetString(rom, 0xAC, 4) != code)
				throw new TextPetException($"The ROM's game code is not {code}.");
			return rom;
		}

		/// <summary>
		/// The source is either a single offset starting with "0x" or a file of hex offsets, one
		/// per line, where blank lines are ignored.
		/// </summary>
		static IEnumerable<int> Offsets(string source) => (source.StartsWith("0x") ? new[] { source } : File.ReadAllLines(source))
			.Where(l => l.Trim() != "").Select(l => Convert.ToInt32(l.Trim(), 16));

		// Hands each archive and its file to write
		static void Dump(string[] args, int index, string ext, Action<string, List<byte[]>> write)
		{
			// The game code comes from the argument just before the output folder, which falls
			// back to the working directory.
			var rom = Rom(args[0], args[index - 1]);
			var folder = Directory.CreateDirectory(args.Length > index ? args[index] : ".").FullName;
			foreach (int offset in Offsets(args[1]))
				write(Path.Combine(folder, $"{offset:X6}{ext}"), Scripts(rom, offset) ?? throw new TextPetException($"No text archive at 0x{offset:X6}."));
		}

		// Writes each file's archive over the one at its offset
		static void Save(string[] args, int index, string code, string pattern, Func<string, byte[]> archive)
		{
			var rom = Rom(args[0], code);
			foreach (var file in Directory.GetFiles(args[index - 1], pattern))
			{
				int offset = Convert.ToInt32(Path.GetFileNameWithoutExtension(file), 16);
				var data = archive(file);
				// A file is written only over a valid archive at least as long as the new data, so
				// the archives after it stay in place; bytes left over from a longer old archive
				// are not cleared.
				if (Scripts(rom, offset) is List<byte[]> s && Build(s).Length >= data.Length)
					data.CopyTo(rom, offset);
				else
					throw new TextPetException($"{Path.GetFileName(file)} does not fit over a text archive at 0x{offset:X6}.");
			}
			// Without an output path the source ROM file is overwritten.
			File.WriteAllBytes(args.Length > index ? args[index] : args[0], rom);
		}

		// The scripts, or null where no archive is valid
		public static List<byte[]> Scripts(byte[] data, int offset)
		{
			// The first little-endian 16-bit value is the pointer table's byte size, so a size of
			// 4 means 2 scripts; scripts start right after the table.
			int tableSize = offset + 2 > data.Length ? 0 : data[offset] | data[offset + 1] << 8, at = offset + tableSize, end;
			if (tableSize < 2 || tableSize % 2 > 0 || at > data.Length)
				return null;
			var scripts = new List<byte[]>();
			for (int i = offset; i < offset + tableSize; i += 2)
			{
				// Each pointer, relative to the archive start, must equal the end of the previous
				// script, and each script runs up to and including the next 0xE7 byte.
				if (offset + (data[i] | data[i + 1] << 8) != at || (end = Array.IndexOf(data, (byte)0xE7, at) + 1) == 0)
					return null;
				scripts.Add(new ArraySegment<byte>(data, at, end - at).ToArray());
				at = end;
			}
			return scripts;
		}

		// Pointer table, then the scripts
		static byte[] Build(List<byte[]> scripts)
		{
			int at = scripts.Count * 2;
			// Pointers are running sums starting at the table size; scripts of 3 and 5 bytes give
			// pointers 4 and 7 and a 12-byte archive.
			return scripts.SelectMany(s => BitConverter.GetBytes((ushort)((at += s.Length) - s.Length))).Concat(scripts.SelectMany(s => s)).ToArray();
		}

		public static Dictionary<byte, string> Table(string path)
		{
			var table = new Dictionary<byte, string>();
			// Only lines of the form XX=text count, and a later line for the same byte replaces an
			// earlier one.
			foreach (Match m in File.ReadAllLines(path).Select(l => Regex.Match(l, @"^([\dA-Fa-f]{2})=(.+)")).Where(m => m.Success))
				table[Convert.ToByte(m.Groups[1].Value, 16)] = m.Groups[2].Value;
			return table;
		}

		/// <summary>
		/// Bytes missing from the table print as [XX], which Encode turns back into the same byte.
		/// </summary>
		public static string Decode(byte[] script, Dictionary<byte, string> table) => string.Concat(script.Select(b => table.TryGetValue(b, out var text) ? text : $"[{b:X2}]"));

		// Longest table text first, else [XX]
		static byte[] Encode(string line, Dictionary<byte, string> table)
		{
			var bytes = new List<byte>();
			for (var rest = line; rest != "";)
			{
				// A table entry wins over a [XX] literal, and a literal uses up 4 characters.
				var entry = table.Where(e => rest.StartsWith(e.Value, StringComparison.Ordinal)).OrderBy(e => -e.Value.Length).FirstOrDefault();
				var literal = Regex.Match(rest, @"^\[([\dA-Fa-f]{2})]");
				if (entry.Value == null && !literal.Success)
					throw new TextPetException("Cannot encode: " + rest);
				bytes.Add(entry.Value != null ? entry.Key : Convert.ToByte(literal.Groups[1].Value, 16));
				rest = rest.Substring(entry.Value?.Length ?? 4);
			}
			return bytes.ToArray();
		}
	}
}
