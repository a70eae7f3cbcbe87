/**
 * @file
 *
 * This class is a fast bitmask designed for boolean operations.
 */

namespace MideTra.Planner
{
   using System.Diagnostics;


   /// <summary>
   /// Packs a fixed number of bits into 32-bit cells: bit i lives in cell i / 32 at position i %
   /// 32, so bit 70 is bit 6 of cell 2. Two-mask operations loop over this mask's own cell count
   /// and index the operands directly, so each operand needs at least as many cells.
   /// </summary>
   public class Bitmask
   {
      /// <summary>
      /// The smallest storage unit for a cell.
      /// This is tested to be optimal.
      /// </summary>
      public const byte CELLWIDTH = 32;

      /// <summary>
      /// The cells indexed by integer locations.
      /// This is a binary bitmask stored in blocks of 32bits.
      /// </summary>
      internal readonly uint[] cells;

      /// <summary>
      /// An internal count of the total bitcount.
      /// </summary>
      private readonly ushort bitcount;
      private readonly ushort cellcount;

      /// <summary>
      /// Create a bitmask of the given bitcount.
      /// </summary>
      /// <param name="bitcount">the range of bits</param>
      public Bitmask(ushort bitcount)
      {
         this.bitcount = bitcount;

         // bitcount is a ushort, so a mask holds at most 65535 bits.
         this.cellcount = CellCount(bitcount);

         // A new uint array starts zeroed, so every bit begins cleared.
         this.cells = new uint[this.cellcount];
      }

      /// <summary>
      /// The Conditional attributes drop every call, arguments included, from builds that define
      /// neither DEBUG nor UNITY_EDITOR.
      /// </summary>
      [Conditional("DEBUG"), Conditional("UNITY_EDITOR")]
      internal static void Assert(bool condition)
      {
      }

      /// <summary>
      /// Figures out the number of cells required for the specified range of bits.
      /// </summary>
      internal static ushort CellCount(ushort bitcount)
      {
         // Ceiling division: 32 bits need 1 cell, 33 need 2, and 0 need none.
         return (ushort)(bitcount / CELLWIDTH + ((bitcount % CELLWIDTH == 0) ? 0 : 1));
      }

      /// <summary>
      /// @return number of bits in this bitmask
      /// </summary>
      public int CountBits
      {
         // Reports the requested size, not the cell capacity; 40 bits read as 40 even though two
         // cells hold 64.
         get { return bitcount; }
      }

      /// <summary>
      /// Return the value position in bit.
      /// </summary>
      public bool Get(ushort index)
      {
         // 1 << n is an int, and the & promotes both sides to long. For bit 31 the shift is
         // negative, yet sign extension still leaves bit 31 set, so the test holds. An index past
         // the last cell throws.
         return ((cells[index / CELLWIDTH] & (1 << (index % CELLWIDTH))) != 0);
      }

      /// <summary>
      /// Set the value at bit.
      /// </summary>
      public void Set(ushort index, bool value)
      {
         int cellnum = index / CELLWIDTH;

         // Index 37 gives cell 1 and mask 1 << 5, that is 0x20.
         uint mask = (uint)1 << (index % CELLWIDTH);
         if (value)
         {
            cells[cellnum] = cells[cellnum] | mask;
         }
         else
         {
            cells[cellnum] = cells[cellnum] & ~mask;
         }
      }

      public void SetAll()
      {
         for (uint i = 0; i < cellcount; i++)
         {
            // Fills whole cells, so with 40 bits the 24 spare bits in the last cell become set
            // too. These spare bits count in Matches and GetFingerprint but never in FindMSBIndex
            // or FindLSBIndex, which stop at bitcount. NotAll and the Not, Nand, Nor and OrNot
            // operations can set them the same way.
            cells[i] = uint.MaxValue;
         }
      }

      public void ClearAll()
      {
         for (uint i = 0; i < cellcount; i++)
         {
            cells[i] = 0;
         }
      }

      #region Boolean operations

      public void NotAll()
      {
         for (uint i = 0; i < cellcount; i++)
         {
            cells[i] = ~cells[i];
         }
      }

      public void NotFrom(Bitmask a)
      {
         for (uint i = 0; i < cellcount; i++)
         {
            cells[i] = ~a.cells[i];
         }
      }

      public void SetFrom(Bitmask a)
      {
         for (uint i = 0; i < cellcount; i++)
         {
            cells[i] = a.cells[i];
         }
      }

      public void SetFrom(ref uint[] a)
      {
         for (uint i = 0; i < cellcount; i++)
         {
            cells[i] = a[i];
         }
      }

      /// <summary>
      /// Each cell is read before it is written, so a or b may be this mask itself.
      /// </summary>
      public void AndFrom(Bitmask a, Bitmask b)
      {
         for (uint i = 0; i < cellcount; i++)
         {
            cells[i] = a.cells[i] & b.cells[i];
         }
      }

      public void AndWith(Bitmask a)
      {
         for (uint i = 0; i < cellcount; i++)
         {
            cells[i] = cells[i] & a.cells[i];
         }
      }

      public void OrFrom(Bitmask a, Bitmask b)
      {
         for (uint i = 0; i < cellcount; i++)
         {
            cells[i] = a.cells[i] | b.cells[i];
         }
      }

      public void OrWith(Bitmask a)
      {
         for (uint i = 0; i < cellcount; i++)
         {
            cells[i] = cells[i] | a.cells[i];
         }
      }

      public void XorFrom(Bitmask a, Bitmask b)
      {
         for (uint i = 0; i < cellcount; i++)
         {
            cells[i] = a.cells[i] ^ b.cells[i];
         }
      }

      public void XorWith(Bitmask a)
      {
         for (uint i = 0; i < cellcount; i++)
         {
            cells[i] = cells[i] ^ a.cells[i];
         }
      }

      public void NandFrom(Bitmask a, Bitmask b)
      {
         for (uint i = 0; i < cellcount; i++)
         {
            cells[i] = ~(a.cells[i] & b.cells[i]);
         }
      }

      public void NandWith(Bitmask a)
      {
         for (uint i = 0; i < cellcount; i++)
         {
            cells[i] = ~(cells[i] & a.cells[i]);
         }
      }

      public void NorFrom(Bitmask a, Bitmask b)
      {
         for (uint i = 0; i < cellcount; i++)
         {
            cells[i] = ~(a.cells[i] | b.cells[i]);
         }
      }

      public void NorWith(Bitmask a)
      {
         for (uint i = 0; i < cellcount; i++)
         {
            cells[i] = ~(cells[i] | a.cells[i]);
         }
      }

      /// <summary>
      /// Keeps bits set in a but not in b, a set difference.
      /// </summary>
      public void AndNotFrom(Bitmask a, Bitmask b)
      {
         for (uint i = 0; i < cellcount; i++)
         {
            cells[i] = a.cells[i] & ~b.cells[i];
         }
      }

      public void AndNotWith(Bitmask a)
      {
         for (uint i = 0; i < cellcount; i++)
         {
            cells[i] = cells[i] & ~a.cells[i];
         }
      }

      public void OrNotFrom(Bitmask a, Bitmask b)
      {
         for (uint i = 0; i < cellcount; i++)
         {
            cells[i] = a.cells[i] | ~b.cells[i];
         }
      }

      public void OrNotWith(Bitmask a)
      {
         for (uint i = 0; i < cellcount; i++)
         {
            cells[i] = cells[i] | ~a.cells[i];
         }
      }

      /// <summary>
      /// Compares whole cells including the spare bits, and an empty mask matches anything.
      /// </summary>
      public bool Matches(Bitmask a)
      {
         bool result = true;
         for (uint i = 0; i < cellcount; i++)
         {
            result = result && (cells[i] == a.cells[i]);
         }
         return result;
      }

      #endregion

      #region Other functions

      /// <summary>
      /// Scans one bit at a time from the top. With bits 3 and 9 set, FindMSBIndex(true) gives 9
      /// and FindLSBIndex(true) gives 3; -1 means no bit in range has the value.
      /// </summary>
      public int FindMSBIndex(bool value)
      {
         for (int i = bitcount - 1; i >= 0; i--)
         {
            if (Get((ushort)i) == value)
            {
               return i;
            }
         }
         return -1;
      }

      public int FindLSBIndex(bool value)
      {
         for (int i = 0; i < bitcount; i++)
         {
            if (Get((ushort)i) == value)
            {
               return i;
            }
         }
         return -1;
      }

      public bool Matches(ref uint[] a)
      {
         bool result = true;
         for (uint i = 0; i < cellcount; i++)
         {
            result = result && (cells[i] == a[i]);
         }
         return result;
      }

      /// <summary>
      /// Writes a raw cell, which can also set the spare bits past bitcount.
      /// </summary>
      internal void SetCell(ushort cell, uint value)
      {
         cells[cell] = value;
      }

      internal uint GetCell(ushort cell)
      {
         return cells[cell];
      }

      internal uint GetFingerprint()
      {
         uint fp = 0;
         for (uint i = 0; i < cellcount; i++)
         {
            // XOR folding gives equal masks the same fingerprint, but different masks can share
            // one too: cells {1, 1} and {0, 0} both give 0, and swapping cells leaves it
            // unchanged.
            fp = fp ^ cells[i];
         }
         return fp;
      }

      #endregion
   }
}
