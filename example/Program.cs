using System;

// Prints the CRC of a file: dotnet run --project example -- CRC32 path/to/file
CRC crc = new CRC(Enum.Parse<CRC.CRCalgorithm>(args[0]));
// Hex output is not zero-padded, so narrower CRCs print fewer digits.
Console.WriteLine(crc.GetFileCrc(args[1]).ToString("X"));
