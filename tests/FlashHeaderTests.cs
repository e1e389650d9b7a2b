/*
 * Tests the two byte layouts that the FlashHeader cast reads, the layout it writes, and its
 * equality and text output. The fixed form keeps each string in an 84-byte slot, while the
 * length-prefixed form gives each string a 2-byte count. Sample returns a known header, which
 * tests then change in their own copies.
 */
using System;
using System.Text;
using Talrelor;
using Xunit;

namespace Tests {
	public class FlashHeaderTests {
		static FlashHeader Sample() {
			FlashHeader h = new FlashHeader();
			h.IMGcheckField = 0xA1B2C3D4;
			h.FILEcheckField = 7;
			h.ProdName = "Unify-X";
			h.Version = "4.12";
			h.SerialNumber = "SN-0042";
			h.productID = 11;
			h.prodIDExt = 12;
			h.LoadAddress = 0x8000;
			h.EndAddress = 0x9000;
			h.EntryAddress = 0x8004;
			h.ItisApplication = true;
			return h;
		}

		[Fact]
		public void ReadsFixedForm() {
			// Fixed offsets: two 4-byte checks at 0 and 4, strings at 8, 92 and 176, five 4-byte
			// values from 260, and the flag at 280.
			byte[] raw = new byte[FlashHeader.FLASHHEADER_MAX_SIZE];
			BitConverter.GetBytes(5u).CopyTo(raw, 0);
			BitConverter.GetBytes(6u).CopyTo(raw, 4);
			Encoding.ASCII.GetBytes("Unify-X").CopyTo(raw, 8);
			Encoding.ASCII.GetBytes("4.12").CopyTo(raw, 92);
			Encoding.ASCII.GetBytes("SN-0042").CopyTo(raw, 176);
			for (int i = 0; i < 5; i++) {
				BitConverter.GetBytes((uint)(100 + i)).CopyTo(raw, 260 + 4 * i);
			}
			raw[280] = 1;
			FlashHeader h = (FlashHeader)raw;
			Assert.Equal(5u, h.IMGcheckField);
			Assert.Equal(6u, h.FILEcheckField);
			Assert.Equal("Unify-X", h.ProdName);
			Assert.Equal("4.12", h.Version);
			Assert.Equal("SN-0042", h.SerialNumber);
			Assert.Equal(100u, h.productID);
			Assert.Equal(101u, h.prodIDExt);
			Assert.Equal(102u, h.LoadAddress);
			Assert.Equal(103u, h.EndAddress);
			Assert.Equal(104u, h.EntryAddress);
			Assert.True(h.ItisApplication);
		}

		[Fact]
		public void ReadsLengthPrefixedForm() {
			// 8 check bytes, three counted strings of 1 char, 20 bytes of IDs and addresses, 1 flag
			byte[] raw = new byte[FlashHeader.FLASHHEADER_MIN_SIZE];
			BitConverter.GetBytes(5u).CopyTo(raw, 0);
			BitConverter.GetBytes(6u).CopyTo(raw, 4);
			string chars = "PVS";
			for (int i = 0; i < 3; i++) {
				// Each counted string takes 3 bytes: a 2-byte length of 1 at 8, 11 and 14, with
				// its char two bytes after that. The IDs therefore start at 17.
				raw[8 + 3 * i] = 1;
				raw[10 + 3 * i] = (byte)chars[i];
			}
			for (int i = 0; i < 5; i++) {
				BitConverter.GetBytes((uint)(100 + i)).CopyTo(raw, 17 + 4 * i);
			}
			raw[37] = 1;
			FlashHeader h = (FlashHeader)raw;
			Assert.Equal(6u, h.FILEcheckField);
			Assert.Equal("P", h.ProdName);
			Assert.Equal("V", h.Version);
			Assert.Equal("S", h.SerialNumber);
			Assert.Equal(100u, h.productID);
			Assert.Equal(104u, h.EntryAddress);
			Assert.True(h.ItisApplication);
		}

		[Theory]
		[InlineData(37)]
		[InlineData(285)]
		public void RejectsOtherLengths(int length) {
			// 37 stops just before the flag index that the counted test sets, and both lengths
			// must throw with this exact message.
			Exception e = Assert.Throws<Exception>(() => (FlashHeader)new byte[length]);
			Assert.Equal("Invalid FlashHeader", e.Message);
		}

		[Fact]
		public void WriterTerminatesEachStringOnce() {
			FlashHeader h = Sample();
			h.ProdName = "A";
			h.Version = "1";
			h.SerialNumber = "S\0";
			byte[] raw = (byte[])h;
			Assert.Equal(44, raw.Length);
			// Counts include the terminator. "A" gives 2, and "S\0" also gives 2 because a string
			// that already ends in a null gets no second one.
			Assert.Equal(2, BitConverter.ToUInt16(raw, 8));
			Assert.Equal((byte)'A', raw[10]);
			Assert.Equal(0, raw[11]);
			Assert.Equal(2, BitConverter.ToUInt16(raw, 12));
			Assert.Equal(2, BitConverter.ToUInt16(raw, 16));
		}

		[Fact]
		public void WrittenBytesReadBackEqual() {
			FlashHeader written = Sample();
			FlashHeader back = (FlashHeader)(byte[])written;
			Assert.True(back == written);
			Assert.Equal(written.GetHashCode(), back.GetHashCode());
			// 246 string chars with their terminators would make 284 bytes, the fixed form's size
			written.ProdName = new string('P', 83);
			written.Version = new string('V', 81);
			written.SerialNumber = new string('S', 79);
			// Reading must still choose the counted layout here, even though the buffer's length
			// matches the fixed form.
			Assert.True((FlashHeader)(byte[])written == written);
		}

		[Fact]
		public void ComparesHeaders() {
			FlashHeader a = Sample();
			FlashHeader b = Sample();
			Assert.True(a.Equals((object)b));
			// Changing one address is enough to make != true. Null and a string never equal a
			// header.
			b.EndAddress++;
			Assert.True(a != b);
			Assert.False(a.Equals(null));
			Assert.False(a.Equals("Unify-X"));
		}

		[Fact]
		public void PrintsOneFieldALine() {
			// 0xA1B2C3D4 prints as 2712847316, and 0x8000, 0x9000 and 0x8004 print as 32768, 36864
			// and 32772. A newline follows every value.
			string expected = "2712847316\n7\nUnify-X\n4.12\nSN-0042\n11\n12\n32768\n36864\n32772\nTrue\n";
			Assert.Equal(expected.Replace("\n", Environment.NewLine), Sample().ToString());
		}
	}
}
