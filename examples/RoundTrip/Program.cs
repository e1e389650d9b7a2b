/*
 * Builds a sample header, casts it to a byte array and back, then prints the byte count, the
 * fields read back and whether the two headers compare equal.
 */
using System;
using Talrelor;

namespace RoundTrip {
	class Program {
		static void Main() {
			// Sample header: write it to bytes, then read those bytes back
			FlashHeader written = new FlashHeader();
			written.IMGcheckField = 0xA1B2C3D4;
			written.FILEcheckField = 0x0BADF00D;
			written.ProdName = "Unify-X";
			written.Version = "4.12";
			written.SerialNumber = "SN-0042";
			written.productID = 42;
			written.prodIDExt = 1;
			written.LoadAddress = 0x08000000;
			written.EndAddress = 0x0801FFFF;
			written.EntryAddress = 0x08000100;
			written.ItisApplication = true;
			byte[] raw = (byte[])written;
			FlashHeader back = (FlashHeader)raw;
			Console.WriteLine("Bytes written: " + raw.Length);
			Console.Write(back.ToString());
			// True means the byte form kept everything that == compares.
			Console.WriteLine("Equal to the header written: " + (back == written));
		}
	}
}
