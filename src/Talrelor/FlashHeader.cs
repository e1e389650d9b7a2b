/*
 * Converts a firmware image header between a byte array and a struct of check values, three text
 * fields, IDs and addresses, and also compares and prints headers. Reading picks one of two
 * layouts by array length: exactly 284 bytes is a fixed layout with 84-byte string slots at set
 * offsets, while 38 to 283 bytes is a packed layout where each string follows a 2-byte count.
 * Writing always produces the packed layout, adds a NUL to the end of each string, and shortens a
 * 284-byte result so it is not read back as the fixed layout. Equality checks every field, and the
 * hash is taken from the one-line-per-field ToString text, so equal headers hash alike.
 */
using System;
using System.Text;

namespace Talrelor {
	/// <summary>
	/// This type exactly how the image header in the download is dipicited in the talrelor unify FW that is loaded into the analyzer.
	/// </summary>
	public struct FlashHeader {
		//Exact mirror of the header of the talrelor unify image
		//total size limit <= 284 bytes
		public const int FLASHHEADER_MAX_SIZE = 284;
		/// <summary>
		/// Width of each string slot in the fixed 284-byte layout; only the reader uses it.
		/// </summary>
		public const int MAX_STRINGSIZE = 84;
		/// <summary>
		/// Smallest array the packed reader accepts; anything shorter is rejected as invalid.
		/// </summary>
		public const int FLASHHEADER_MIN_SIZE = 38;

		public uint IMGcheckField, FILEcheckField;

		/// <summary>
		/// Each char stands for one byte with a code from 0 to 255; the writer needs these strings
		/// to be non-null and every char at most 255.
		/// </summary>
		public string ProdName;

		public string Version;

		public string SerialNumber;

		public uint productID, prodIDExt;

		public uint LoadAddress;

		public uint EndAddress;

		public uint EntryAddress;

		/// <summary>
		/// Stored as a single byte; on reading, any nonzero byte gives true.
		/// </summary>
		public bool ItisApplication;

		//Provide rawdata/new struct rep conversion: decorations
		public static explicit operator FlashHeader(byte[] rawFlashHeader) {
			// Starts with every number zero and every string null; each branch fills every field
			// before returning it.
			FlashHeader retval = new FlashHeader();
			if (rawFlashHeader.Length == FlashHeader.FLASHHEADER_MAX_SIZE) {
				retval.IMGcheckField = BitConverter.ToUInt32(rawFlashHeader, 0);
				retval.FILEcheckField = BitConverter.ToUInt32(rawFlashHeader, 4);
				retval.ProdName = "";
				int offsetPName = 8;
				retval.Version = "";
				int offsetVersion = 0x5C;
				retval.SerialNumber = "";
				int offsetSerialNum = 0xB0;
				// Each byte becomes the char with the same code. The slots are back to back: 8 +
				// 84 = 92 (0x5C), 92 + 84 = 176 (0xB0), and 176 + 84 = 260, where productID
				// starts.
				for (int i = 0; i < MAX_STRINGSIZE; i++) {
					retval.ProdName += Convert.ToChar(rawFlashHeader[offsetPName + i]);
					retval.Version += Convert.ToChar(rawFlashHeader[offsetVersion + i]);
					retval.SerialNumber += Convert.ToChar(rawFlashHeader[offsetSerialNum + i]);
				}
				//Nuke null strings
				retval.ProdName = retval.ProdName.TrimEnd(new char[] { '\0' });
				retval.Version = retval.Version.TrimEnd(new char[] { '\0' });
				retval.SerialNumber = retval.SerialNumber.TrimEnd(new char[] { '\0' });
				retval.productID = BitConverter.ToUInt32(rawFlashHeader, 260);
				retval.prodIDExt = BitConverter.ToUInt32(rawFlashHeader, 264);
				retval.LoadAddress = BitConverter.ToUInt32(rawFlashHeader, 268);
				retval.EndAddress = BitConverter.ToUInt32(rawFlashHeader, 272);
				retval.EntryAddress = BitConverter.ToUInt32(rawFlashHeader, 276);
				// Bytes 281 to 283 of the fixed layout are never read.
				retval.ItisApplication = BitConverter.ToBoolean(rawFlashHeader, 280);
				return retval;
			} else if ((rawFlashHeader.Length < FlashHeader.FLASHHEADER_MAX_SIZE)
				&& (rawFlashHeader.Length >= FlashHeader.FLASHHEADER_MIN_SIZE)) {
				// Cursor through the packed layout; the position of every field after a string
				// depends on the counts read before it.
				int offset = 0;
				UInt16 stringLength = 0;
				retval.IMGcheckField = BitConverter.ToUInt32(rawFlashHeader, offset);
				offset += sizeof(uint);
				retval.FILEcheckField = BitConverter.ToUInt32(rawFlashHeader, offset);
				offset += sizeof(uint);
				//string 1
				stringLength = BitConverter.ToUInt16(rawFlashHeader, offset);
				offset += sizeof(UInt16);
				string temp = "";
				for (int i = 0; i < stringLength; i++) {
					temp += Convert.ToChar(rawFlashHeader[offset]);
					offset++;
				}
				// The writer counts its added NUL, so trimming it here lets a written header read
				// back with its original strings.
				retval.ProdName = temp.TrimEnd(new char[] { '\0' });
				//string 2
				stringLength = BitConverter.ToUInt16(rawFlashHeader, offset);
				offset += sizeof(UInt16);
				temp = "";
				for (int i = 0; i < stringLength; i++) {
					temp += Convert.ToChar(rawFlashHeader[offset]);
					offset++;
				}
				retval.Version = temp.TrimEnd(new char[] { '\0' });
				//string 3
				stringLength = BitConverter.ToUInt16(rawFlashHeader, offset);
				offset += sizeof(UInt16);
				temp = "";
				for (int i = 0; i < stringLength; i++) {
					temp += Convert.ToChar(rawFlashHeader[offset]);
					offset++;
				}
				retval.SerialNumber = temp.TrimEnd(new char[] { '\0' });
				retval.productID = BitConverter.ToUInt32(rawFlashHeader, offset);
				offset += sizeof(uint);
				retval.prodIDExt = BitConverter.ToUInt32(rawFlashHeader, offset);
				offset += sizeof(uint);
				retval.LoadAddress = BitConverter.ToUInt32(rawFlashHeader, offset);
				offset += sizeof(uint);
				retval.EndAddress = BitConverter.ToUInt32(rawFlashHeader, offset);
				offset += sizeof(uint);
				retval.EntryAddress = BitConverter.ToUInt32(rawFlashHeader, offset);
				offset += sizeof(uint);
				// Example: for the 44-byte array from "A", "1", "S", the strings end at offset 20,
				// the five uints fill 20 to 39, the flag is byte 40, and bytes 41 to 43 are
				// ignored.
				retval.ItisApplication = BitConverter.ToBoolean(rawFlashHeader, offset);
			} else {
				// Reached for arrays shorter than 38 or longer than 284 bytes.
				throw new Exception("Invalid FlashHeader");
			}

			return retval;
		}
		/// <summary>
		/// The header arrives as a copy, since it is a struct passed by value, so adding NULs below
		/// does not change the caller's strings.
		/// </summary>
		public static explicit operator byte[](FlashHeader theFlashHeader) {
			//Decorations, Decorations, we like decos
			if (!theFlashHeader.ProdName.EndsWith("\0", StringComparison.Ordinal)) theFlashHeader.ProdName = theFlashHeader.ProdName + "\0";
			if (!theFlashHeader.Version.EndsWith("\0", StringComparison.Ordinal)) theFlashHeader.Version = theFlashHeader.Version + "\0";
			if (!theFlashHeader.SerialNumber.EndsWith("\0", StringComparison.Ordinal)) theFlashHeader.SerialNumber = theFlashHeader.SerialNumber + "\0";
			// Written data is 35 bytes plus the string lengths (8 check bytes, three 2-byte
			// counts, 20 bytes of IDs and addresses, 1 flag byte), so the last 3 bytes stay zero
			// (2 where the array would be 284 bytes long).
			// Example: "A", "1", "S" become 2 chars each, giving a 44-byte array with 41 bytes
			// written.
			byte[] temp = new byte[FLASHHEADER_MIN_SIZE + theFlashHeader.ProdName.Length + theFlashHeader.Version.Length + theFlashHeader.SerialNumber.Length];
			int offset = 0;
			//dehexify
			byte[] tempData = BitConverter.GetBytes(theFlashHeader.IMGcheckField);
			tempData.CopyTo(temp, offset);
			offset += tempData.Length;
			tempData = BitConverter.GetBytes(theFlashHeader.FILEcheckField);
			tempData.CopyTo(temp, offset);
			offset += tempData.Length;
			//dehexify string
			tempData = BitConverter.GetBytes((ushort)theFlashHeader.ProdName.Length);
			tempData.CopyTo(temp, offset);
			offset += tempData.Length;
			for (int i = 0; i < theFlashHeader.ProdName.Length; i++) {
				// Convert.ToByte throws OverflowException for any char above 255.
				temp[offset] = Convert.ToByte(theFlashHeader.ProdName[i]);
				offset++;
			}
			tempData = BitConverter.GetBytes((ushort)theFlashHeader.Version.Length);
			tempData.CopyTo(temp, offset);
			offset += tempData.Length;
			for (int i = 0; i < theFlashHeader.Version.Length; i++) {
				temp[offset] = Convert.ToByte(theFlashHeader.Version[i]);
				offset++;
			}
			tempData = BitConverter.GetBytes((ushort)theFlashHeader.SerialNumber.Length);
			tempData.CopyTo(temp, offset);
			offset += tempData.Length;
			for (int i = 0; i < theFlashHeader.SerialNumber.Length; i++) {
				temp[offset] = Convert.ToByte(theFlashHeader.SerialNumber[i]);
				offset++;
			}
			tempData = BitConverter.GetBytes(theFlashHeader.productID);
			tempData.CopyTo(temp, offset);
			offset += tempData.Length;
			tempData = BitConverter.GetBytes(theFlashHeader.prodIDExt);
			tempData.CopyTo(temp, offset);
			offset += tempData.Length;
			tempData = BitConverter.GetBytes(theFlashHeader.LoadAddress);
			tempData.CopyTo(temp, offset);
			offset += tempData.Length;
			tempData = BitConverter.GetBytes(theFlashHeader.EndAddress);
			tempData.CopyTo(temp, offset);
			offset += tempData.Length;
			tempData = BitConverter.GetBytes(theFlashHeader.EntryAddress);
			tempData.CopyTo(temp, offset);
			offset += tempData.Length;
			tempData = BitConverter.GetBytes(theFlashHeader.ItisApplication);
			tempData.CopyTo(temp, offset);
			offset += tempData.Length;
			// 284 bytes would be read back as the fixed form, so that size drops one zero byte
			if (temp.Length == FLASHHEADER_MAX_SIZE) Array.Resize(ref temp, FLASHHEADER_MAX_SIZE - 1);
			return temp;
		}
		/// <summary>
		/// Strings are compared by value, ordinally, so "A" and "A\0" differ; headers read back
		/// from bytes compare equal because the reader trims the NUL again.
		/// </summary>
		public static bool operator ==(FlashHeader lhs, FlashHeader rhs) {
			//simple ifdonts
			if (lhs.IMGcheckField != rhs.IMGcheckField
				|| lhs.FILEcheckField != rhs.FILEcheckField
				|| lhs.ProdName != rhs.ProdName
				|| lhs.Version != rhs.Version
				|| lhs.SerialNumber != rhs.SerialNumber
				|| lhs.productID != rhs.productID
				|| lhs.prodIDExt != rhs.prodIDExt
				|| lhs.LoadAddress != rhs.LoadAddress
				|| lhs.EndAddress != rhs.EndAddress
				|| lhs.EntryAddress != rhs.EntryAddress
				|| lhs.ItisApplication != rhs.ItisApplication
			)
				return false;
			return true;
		}
		public static bool operator !=(FlashHeader lhs, FlashHeader rhs) {
			return !(lhs == rhs);
		}
		/// <summary>
		/// Unboxing null or a value of another type throws, and the catch turns that into false.
		/// </summary>
		public override bool Equals(object obj) {
			try {
				return this == (FlashHeader)obj;
			} catch {
				return false;
			}
		}
		/// <summary>
		/// Headers that are equal by == have identical field values, so their ToString text and its
		/// hash match as well.
		/// </summary>
		public override int GetHashCode() {
			return this.ToString().GetHashCode();
		}
		public override string ToString() {
			// 400 is only the starting capacity; longer strings still fit because the builder
			// grows.
			StringBuilder retval = new StringBuilder(400);
			retval.AppendLine(IMGcheckField.ToString());
			retval.AppendLine(FILEcheckField.ToString());
			retval.AppendLine(ProdName);
			retval.AppendLine(Version);
			retval.AppendLine(SerialNumber);
			retval.AppendLine(productID.ToString());
			retval.AppendLine(prodIDExt.ToString());
			retval.AppendLine(LoadAddress.ToString());
			retval.AppendLine(EndAddress.ToString());
			retval.AppendLine(EntryAddress.ToString());
			retval.AppendLine(ItisApplication.ToString());
			return retval.ToString();
		}
	}
}
