/*
 * Parses typed values out of a byte array that the constructor places in a List<byte>, recording
 * that list's starting size. Remaining and Position are both derived from
 * StaticHolder31.Call(buffer). Most typed reads share one shape: a leading tag byte checked
 * against a fixed value, a variable-length integer from ReadVarInt, a check of that integer
 * against Remaining, then the payload. ReadByte and ReadBytes are the bound-checked primitives the
 * other reads build on. Methods with a try block replace any ArgumentOutOfRangeException with an
 * error from ReadErrorFactory that uses one shared message.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace App.Markers
{
    internal class ByteReader
    {
        /// <summary>
        /// Working list that all reads operate on; it is created and filled only in the
        /// constructor.
        /// </summary>
        private List<byte> buffer;
        /// <summary>
        /// Result of StaticHolder31.Call(buffer) taken right after the list is filled; Position
        /// subtracts the current result from it.
        /// </summary>
        private int initialLength;
        internal ByteReader(byte[] data)
        {
            // The capacity comes from the input's length, so filling the list on the next line
            // need not grow it.
            buffer = new List<byte>((int)ByteArrayLengths.GetLength(data));
            StaticHolder30.Call(buffer, data);
            // This must run after the fill, or initialLength would not match the filled list and
            // Position would be off.
            initialLength = StaticHolder31.Call(buffer);
        }
        internal int Position()
        {
            // For example, if initialLength is 10 and Remaining now gives 4, Position returns 6.
            return initialLength - StaticHolder31.Call(buffer);
        }
        internal int Remaining()
        {
            return StaticHolder31.Call(buffer);
        }
        /// <summary>
        /// Decodes a variable-length integer whose first byte either is the whole value or says how
        /// many more bytes follow.
        /// </summary>
        private int ReadVarInt()
        {
            int result = IntValues.Get(84);
            try
            {
                byte first = ReadByte();
                // If masking with IntValues.Get(88) leaves the byte unchanged, the byte itself is
                // the result and no further byte is read.
                if (first == (first & IntValues.Get(88)))
                {
                    return first;
                }
                // Otherwise the bits kept by IntValues.Get(92) give the count of following bytes,
                // and the first byte adds nothing else to the result.
                int count = first & IntValues.Get(92);
                // A count above IntValues.Get(96) is rejected before any following byte is read.
                if (count > IntValues.Get(96))
                {
                    StringBuilder message = BuilderFactory.Invoke(StringResources.Get(469));
                    ModuleMarker.Call(message, StringResources.Get(520), StaticHolder50.Invoke(ref count, FormatProviderSource.Invoke()));
                    throw StaticHolder53.Invoke(StaticHolder34.Call(message));
                }
                // Each pass shifts the value built so far left and ORs in the next byte, so
                // earlier bytes end up in higher positions; count drops by IntValues.Get(104) per
                // pass until it is zero.
                while (count != 0)
                {
                    count -= IntValues.Get(104);
                    result = result << IntValues.Get(100);
                    result |= ReadByte();
                }
            }
            catch (ArgumentOutOfRangeException ex)
            {
                // The caught exception is handed to ReadErrorFactory together with the shared
                // message, and the result is thrown instead.
                throw ReadErrorFactory.Invoke(StringResources.Get(565), ex);
            }
            return result;
        }
        internal byte[] ReadByteArray()
        {
            try
            {
                // The first byte is read and discarded without being compared to a tag, unlike the
                // other length-prefixed reads.
                ReadByte();
                int length = ReadVarInt();
                // A declared length larger than what is left is rejected before any payload byte
                // is read.
                if (length > Remaining())
                {
                    StringBuilder message = BuilderFactory.Invoke(StringResources.Get(600));
                    int remaining = Remaining();
                    BuilderAppender.Call(message, StringResources.Get(219), StaticHolder50.Invoke(ref length, FormatProviderSource.Invoke()), StaticHolder50.Invoke(ref remaining, FormatProviderSource.Invoke()));
                    throw StaticHolder53.Invoke(StaticHolder34.Call(message));
                }
                return ReadBytes(length);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                throw ReadErrorFactory.Invoke(StringResources.Get(565), ex);
            }
        }
        internal byte ReadByte()
        {
            // An empty buffer is reported with a message built from IntValues.Get(108) and the
            // current Remaining, rather than left to the list access.
            if (Remaining() == 0)
            {
                StringBuilder message = BuilderFactory.Invoke(StringResources.Get(600));
                int wanted = IntValues.Get(108);
                string wantedText = StaticHolder50.Invoke(ref wanted, FormatProviderSource.Invoke());
                int remaining = Remaining();
                BuilderAppender.Call(message, StringResources.Get(219), wantedText, StaticHolder50.Invoke(ref remaining, FormatProviderSource.Invoke()));
                throw StaticHolder53.Invoke(StaticHolder34.Call(message));
            }
            else
            {
                // A single byte goes through ReadBytes, so it gets the same bound check and
                // exception wrapping as a longer read; one element of the returned array is taken.
                return ReadBytes(IntValues.Get(112))[IntValues.Get(116)];
            }
        }
        internal byte[] ReadBytes(int length)
        {
            // Requests larger than Remaining fail up front, and the message gives both the
            // requested and the available counts.
            if (length > Remaining())
            {
                StringBuilder message = BuilderFactory.Invoke(StringResources.Get(600));
                int remaining = Remaining();
                BuilderAppender.Call(message, StringResources.Get(219), StaticHolder50.Invoke(ref length, FormatProviderSource.Invoke()), StaticHolder50.Invoke(ref remaining, FormatProviderSource.Invoke()));
                throw StaticHolder53.Invoke(StaticHolder34.Call(message));
            }
            else
            {
                byte[] result = ByteArrays.CreateArray(length);
                try
                {
                    // Both list calls take the same length, so the bytes copied into result and
                    // the amount passed to SurfaceMarker always agree.
                    StaticHolder24.Call(buffer, IntValues.Get(120), result, IntValues.Get(124), length);
                    SurfaceMarker.Call(buffer, IntValues.Get(128), length);
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    throw ReadErrorFactory.Invoke(StringResources.Get(565), ex);
                }
                return result;
            }
        }
        /// <summary>
        /// Compares a fixed value with what StyleMarker returns for the buffer at a fixed index;
        /// this does not go through ReadByte, so the empty check and exception wrapping do not
        /// apply.
        /// </summary>
        internal bool ReadBool()
        {
            return IntValues.Get(132) == StyleMarker.Call(buffer, IntValues.Get(136));
        }
        /// <summary>
        /// Reads a two-byte marker: the first byte must equal IntValues.Get(140) and the second
        /// must be zero, or an error naming the bad byte is thrown.
        /// </summary>
        internal int ReadInt()
        {
            try
            {
                byte marker = ReadByte();
                if (IntValues.Get(140) != marker)
                {
                    StringBuilder message = BuilderFactory.Invoke(StringResources.Get(633));
                    ModuleMarker.Call(message, StringResources.Get(664), StaticHolder20.Invoke(ref marker, FormatProviderSource.Invoke()));
                    throw StaticHolder53.Invoke(StaticHolder34.Call(message));
                }
                marker = ReadByte();
                if (marker != 0)
                {
                    StringBuilder message = BuilderFactory.Invoke(StringResources.Get(715));
                    ModuleMarker.Call(message, StringResources.Get(764), StaticHolder20.Invoke(ref marker, FormatProviderSource.Invoke()));
                    throw StaticHolder53.Invoke(StaticHolder34.Call(message));
                }
                // The result is a fixed IntValues entry; the two bytes read only decide whether it
                // is returned or an error is thrown.
                return IntValues.Get(144);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                throw ReadErrorFactory.Invoke(StringResources.Get(565), ex);
            }
        }
        /// <summary>
        /// Same pattern as ReadBool, with its own constant and index.
        /// </summary>
        internal bool ReadFlag()
        {
            return IntValues.Get(148) == StyleMarker.Call(buffer, IntValues.Get(152));
        }
        /// <summary>
        /// Checks a tag byte against IntValues.Get(156), then reads a variable-length integer and
        /// returns it as a count.
        /// </summary>
        internal int ReadCheckedVarInt()
        {
            try
            {
                byte marker = ReadByte();
                if (IntValues.Get(156) != marker)
                {
                    StringBuilder message = BuilderFactory.Invoke(StringResources.Get(783));
                    ModuleMarker.Call(message, StringResources.Get(664), StaticHolder20.Invoke(ref marker, FormatProviderSource.Invoke()));
                    throw StaticHolder53.Invoke(StaticHolder34.Call(message));
                }
                int value = ReadVarInt();
                // The count must fit in what is left, but those bytes are not read here and stay
                // in the buffer.
                if (value > Remaining())
                {
                    StringBuilder message = BuilderFactory.Invoke(StringResources.Get(168));
                    int remaining = Remaining();
                    BuilderAppender.Call(message, StringResources.Get(219), StaticHolder50.Invoke(ref value, FormatProviderSource.Invoke()), StaticHolder50.Invoke(ref remaining, FormatProviderSource.Invoke()));
                    throw StaticHolder53.Invoke(StaticHolder34.Call(message));
                }
                return value;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                throw ReadErrorFactory.Invoke(StringResources.Get(565), ex);
            }
        }
        /// <summary>
        /// Same pattern as ReadBool, with its own constant and index.
        /// </summary>
        internal bool ReadSecondFlag()
        {
            return IntValues.Get(160) == StyleMarker.Call(buffer, IntValues.Get(164));
        }
        /// <summary>
        /// Same steps as ReadCheckedVarInt, but with the tag IntValues.Get(168) and different
        /// messages.
        /// </summary>
        internal int ReadCheckedVarIntAlt()
        {
            try
            {
                byte marker = ReadByte();
                if (IntValues.Get(168) != marker)
                {
                    StringBuilder message = BuilderFactory.Invoke(StringResources.Get(822));
                    ModuleMarker.Call(message, StringResources.Get(664), StaticHolder20.Invoke(ref marker, FormatProviderSource.Invoke()));
                    throw StaticHolder53.Invoke(StaticHolder34.Call(message));
                }
                int value = ReadVarInt();
                if (value > Remaining())
                {
                    StringBuilder message = BuilderFactory.Invoke(StringResources.Get(869));
                    int remaining = Remaining();
                    BuilderAppender.Call(message, StringResources.Get(219), StaticHolder50.Invoke(ref value, FormatProviderSource.Invoke()), StaticHolder50.Invoke(ref remaining, FormatProviderSource.Invoke()));
                    throw StaticHolder53.Invoke(StaticHolder34.Call(message));
                }
                return value;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                throw ReadErrorFactory.Invoke(StringResources.Get(565), ex);
            }
        }
        /// <summary>
        /// Same pattern as ReadBool, with its own constant and index.
        /// </summary>
        internal bool ReadThirdFlag()
        {
            return IntValues.Get(172) == StyleMarker.Call(buffer, IntValues.Get(176));
        }
        /// <summary>
        /// Reads a tagged variable-length integer that must be followed by a zero byte, and returns
        /// the integer minus IntValues.Get(192).
        /// </summary>
        internal int ReadVarIntTail()
        {
            try
            {
                byte marker = ReadByte();
                if (IntValues.Get(180) != marker)
                {
                    StringBuilder message = BuilderFactory.Invoke(StringResources.Get(928));
                    ModuleMarker.Call(message, StringResources.Get(664), StaticHolder20.Invoke(ref marker, FormatProviderSource.Invoke()));
                    throw StaticHolder53.Invoke(StaticHolder34.Call(message));
                }
                int value = ReadVarInt();
                // After the integer, one byte is obtained through StyleMarker, then GradientMarker
                // is called on the buffer; that byte must be zero.
                marker = StyleMarker.Call(buffer, IntValues.Get(184));
                GradientMarker.Call(buffer, IntValues.Get(188));
                // The subtraction happens before the zero check but does not affect it, so a
                // nonzero byte still throws.
                value -= IntValues.Get(192);
                if (marker != 0)
                {
                    throw StaticHolder53.Invoke(StringResources.Get(971));
                }
                return value;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                throw ReadErrorFactory.Invoke(StringResources.Get(565), ex);
            }
        }
        /// <summary>
        /// Same pattern as ReadBool, with its own constant and index.
        /// </summary>
        internal bool ReadFourthFlag()
        {
            return IntValues.Get(196) == StyleMarker.Call(buffer, IntValues.Get(200));
        }
        /// <summary>
        /// Tagged counterpart of ReadByteArray: the leading byte must equal IntValues.Get(204)
        /// instead of being skipped, and the length is checked before ReadBytes.
        /// </summary>
        internal byte[] ReadSizedBytes()
        {
            try
            {
                byte marker = ReadByte();
                if (IntValues.Get(204) != marker)
                {
                    StringBuilder message = BuilderFactory.Invoke(StringResources.Get(1048));
                    ModuleMarker.Call(message, StringResources.Get(664), StaticHolder20.Invoke(ref marker, FormatProviderSource.Invoke()));
                    throw StaticHolder53.Invoke(StaticHolder34.Call(message));
                }
                int length = ReadVarInt();
                if (length > Remaining())
                {
                    StringBuilder message = BuilderFactory.Invoke(StringResources.Get(1085));
                    int remaining = Remaining();
                    BuilderAppender.Call(message, StringResources.Get(219), StaticHolder50.Invoke(ref length, FormatProviderSource.Invoke()), StaticHolder50.Invoke(ref remaining, FormatProviderSource.Invoke()));
                    throw StaticHolder53.Invoke(StaticHolder34.Call(message));
                }
                return ReadBytes(length);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                throw ReadErrorFactory.Invoke(StringResources.Get(565), ex);
            }
        }
        /// <summary>
        /// Reads a tagged, length-prefixed run of bytes one element at a time instead of through
        /// ReadBytes.
        /// </summary>
        internal byte[] ReadRepeatedBytes()
        {
            try
            {
                byte marker = ReadByte();
                if (IntValues.Get(208) != marker)
                {
                    StringBuilder message = BuilderFactory.Invoke(StringResources.Get(1134));
                    ModuleMarker.Call(message, StringResources.Get(664), StaticHolder20.Invoke(ref marker, FormatProviderSource.Invoke()));
                    throw StaticHolder53.Invoke(StaticHolder34.Call(message));
                }
                int length = ReadVarInt();
                // The length is checked against Remaining once, up front; the loop below does not
                // check each byte again.
                if (length > Remaining())
                {
                    StringBuilder message = BuilderFactory.Invoke(StringResources.Get(1191));
                    int remaining = Remaining();
                    BuilderAppender.Call(message, StringResources.Get(219), StaticHolder50.Invoke(ref length, FormatProviderSource.Invoke()), StaticHolder50.Invoke(ref remaining, FormatProviderSource.Invoke()));
                    throw StaticHolder53.Invoke(StaticHolder34.Call(message));
                }
                byte[] result = ByteArrays.CreateArray(length);
                // Each pass fills one slot from StyleMarker and then calls GradientMarker; if the
                // step from IntValues.Get(224) is larger than one, the slots skipped keep their
                // initial zero.
                for (int index = IntValues.Get(212); index < length; index += IntValues.Get(224))
                {
                    result[index] = StyleMarker.Call(buffer, IntValues.Get(216));
                    GradientMarker.Call(buffer, IntValues.Get(220));
                }
                return result;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                throw ReadErrorFactory.Invoke(StringResources.Get(565), ex);
            }
        }
    }
}
