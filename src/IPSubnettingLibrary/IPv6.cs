/*
 * Builds a description of one IPv6 address from its text form and an integer that the code uses as
 * a count of leading one bits in a 128-bit mask. The constructor parses the address to 16 bytes
 * and builds the mask bytes. It computes the address count from the mask length. It classifies the
 * address by comparing leading bits of its binary string against fixed patterns. Only for unicast
 * results does it AND and OR the address with the mask to get the network and last address. Those
 * stored results feed the segment test and the two range enumerators, which step addresses with a
 * byte-wise carry increment.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace IPSubnettingLibrary
{
    /// <summary>
    /// Every field is assigned once in the constructor and only read afterwards, so an instance is
    /// effectively immutable after construction.
    /// </summary>
    public class IPv6
    {
        //Return Types
        /// <summary>Type of IPAddress in a Network
        /// <para>IPAddressType.Unicast</para>
        /// <para>IPAddressType.Multicast</para>
        /// <para>IPAddressType.Anycast</para>
        /// <para>IPAddressType.IPXAllocation</para>
        /// <para>IPAddressType.NSAPAllocation</para>
        /// <para>IPAddressType.Reserved</para>
        /// <para>IPAddressType.Unassigned</para> 
        /// </summary>
        public enum IPAddressType
        {
            Unicast, Multicast, Anycast, IPXAllocation, NSAPAllocation, Reserved, Unassigned
        }

        /// <summary>
        /// NULL is the first member and therefore the default, so it stays in _UnicastType whenever
        /// getAddressType takes a branch that does not set a unicast kind.
        /// </summary>
        public enum IPUnicastType
        {
            NULL, Global, Linklocal, Sitelocal
        }

        private string _GivenIPAddress;
        /// <summary>
        /// Big-endian address bytes from IPAddress.GetAddressBytes, expected to be 16 long because
        /// getAddressByteString and the range walkers index bytes 0 to 15.
        /// </summary>
        private byte[] _IPAddressBytes;
        /// <summary>
        /// Mask bytes with ScopeID leading one bits, for example 60 gives bytes 0 to 6 equal to
        /// 255, byte 7 equal to 0xF0 and the rest 0.
        /// </summary>
        private byte[] _ScopeIDBytes;

        /// <summary>
        /// Both addresses are set only when the address type is Unicast and stay null otherwise, so
        /// LastAddress, NetworkAddress and getNetworkRange() depend on that classification.
        /// </summary>
        private IPAddress _LastAddress;
        private IPAddress _NetworkAddress;

        /// <summary>
        /// Mask length as given, kept so getNetworkRange(FirstAddress, Count) can re-test
        /// membership with the same mask.
        /// </summary>
        private int _ScopeID;
        /// <summary>
        /// Stored as a double because 2 to the power 128 minus ScopeID overflows every integer type
        /// for small masks; powers of two stay exact in a double.
        /// </summary>
        private double _MaxHostes;

        private IPAddressType _AddressType;
        /// <summary>
        /// Meaningful only when _AddressType is Unicast; otherwise it keeps the default NULL.
        /// </summary>
        private IPUnicastType _UnicastType;

        public IPAddress LastAddress
        {
            get { return _LastAddress; }
        }

        public IPAddress NetworkAddress
        {
            get { return _NetworkAddress; }
        }

        public string GivenIPAddress
        {
            get { return _GivenIPAddress; }
        }

        public int GivenScopeID
        {
            get { return _ScopeID; }
        }

        public double MaxHostes
        {
            get { return _MaxHostes; }
        }

        public IPAddressType AddressType
        {
            get { return _AddressType; }
        }

        public IPUnicastType UnicastType
        {
            get { return _UnicastType; }
        }

        /// <summary>
        /// The mask is built and validated before classification, so an out-of-range ScopeID throws
        /// even for addresses that are not unicast.
        /// </summary>
        public IPv6(string IPAddress, int ScopeID)
        {
            _GivenIPAddress = IPAddress;
            _ScopeID = ScopeID;

            // Text that IPAddress.Parse rejects ends here as an ArgumentException.
            _IPAddressBytes = getIPAddressBytes(_GivenIPAddress);
            // Throws ArgumentException when ScopeID is 128 or more.
            _ScopeIDBytes = getScopeIDBytes(_ScopeID);

            // Computed for every address type, unlike the network and last address.
            _MaxHostes = getMaxHostes(_ScopeID);

            // Must run before the Unicast check below because it is the only place that sets
            // _AddressType and _UnicastType.
            getAddressType(getAddressByteString(_IPAddressBytes));

            if (_AddressType == IPAddressType.Unicast)
            {
                // Both arrays must line up byte by byte because getLastAddress and
                // getNetworkAddress index the mask with the address index.
                if (_IPAddressBytes.Length != _ScopeIDBytes.Length)
                {
                    throw new ArgumentException("Lengths of IP Address and Subnetmask do not match");
                }
                // Example: address byte 0xAB under mask byte 0xF0 gives 0xAF here and 0xA0 as the
                // network byte below.
                _LastAddress = getLastAddress(_IPAddressBytes, _ScopeIDBytes);
                _NetworkAddress = getNetworkAddress(_IPAddressBytes, _ScopeIDBytes);
            }
        }

        /// <summary>
        /// Shared by the constructor and IsInSameNetworkSegment, so both report bad text with the
        /// same exception type and message.
        /// </summary>
        private byte[] getIPAddressBytes(string IPAddress)
        {
            try
            {
                // Parse also accepts IPv4 text, which yields 4 bytes instead of 16.
                return System.Net.IPAddress.Parse(IPAddress).GetAddressBytes();
            }
            catch
            {
                // The bare catch also turns a null argument into this ArgumentException, and the
                // original exception is not kept as an inner exception.
                throw new ArgumentException("The given String is not an IP Address");
            }
        }

        /// <summary>
        /// Builds the mask as a 128-character string of ones then zeros and converts it eight
        /// characters at a time, so byte 0 holds the first eight bits.
        /// </summary>
        private byte[] getScopeIDBytes(int ScopeID)
        {
            // Only the upper bound is checked, so the largest accepted value is 127 and a full
            // 128-bit mask is rejected.
            if (ScopeID < 128)
            {
                string bitmask = "";
                // Example with 60: sixty ones followed by sixty-eight zeros, giving exactly 128
                // characters for the sixteen substrings below.
                for (int i = 0; i < ScopeID; i++)
                {
                    bitmask += "1";
                }
                for (int i = 0; i < 128 - ScopeID; i++)
                {
                    bitmask += "0";
                }
                // Slice k takes characters 8k to 8k+7, which puts the mask bits in the same
                // big-endian order as GetAddressBytes.
                string[] bitmaskbytes = new string[16];
                bitmaskbytes[0] = bitmask.Substring(0, 8);
                bitmaskbytes[1] = bitmask.Substring(8, 8);
                bitmaskbytes[2] = bitmask.Substring(16, 8);
                bitmaskbytes[3] = bitmask.Substring(24, 8);
                bitmaskbytes[4] = bitmask.Substring(32, 8);
                bitmaskbytes[5] = bitmask.Substring(40, 8);
                bitmaskbytes[6] = bitmask.Substring(48, 8);
                bitmaskbytes[7] = bitmask.Substring(56, 8);
                bitmaskbytes[8] = bitmask.Substring(64, 8);
                bitmaskbytes[9] = bitmask.Substring(72, 8);
                bitmaskbytes[10] = bitmask.Substring(80, 8);
                bitmaskbytes[11] = bitmask.Substring(88, 8);
                bitmaskbytes[12] = bitmask.Substring(96, 8);
                bitmaskbytes[13] = bitmask.Substring(104, 8);
                bitmaskbytes[14] = bitmask.Substring(112, 8);
                bitmaskbytes[15] = bitmask.Substring(120, 8);
                byte[] output = new byte[16];
                for (int i = 0; i < 16; i++)
                {
                    // Base 2 parsing turns "11110000" into 0xF0 and "11111111" into 255.
                    output[i] = Convert.ToByte(bitmaskbytes[i], 2);
                }
                return output;
            }
            else
            {
                // This is the only rejection in this method, and the constructor and
                // IsInSameNetworkSegment both surface it unchanged.
                throw new ArgumentException("The given Int is not an ScopeID");
            }
        }

        /// <summary>
        /// Sets every host bit to one by OR-ing each address byte with the inverted mask byte,
        /// giving the highest address of the segment.
        /// </summary>
        private IPAddress getLastAddress(byte[] IPAddressBytes, byte[] ScopeIDBytes)
        {
            byte[] ipaddress = new byte[IPAddressBytes.Length];

            for (int i = 0; i < ipaddress.Length; i++)
            {
                // In C# the XOR binds tighter than the OR, so this is the address byte OR (mask
                // byte XOR 255); a mask byte of 0xF0 contributes 0x0F and a mask byte of 0 makes
                // the result 255.
                ipaddress[i] = (byte)(IPAddressBytes[i] | ScopeIDBytes[i] ^ 255); //XOR with 255 cause we need it in the Network Part (255 for all Parts)
            }

            return new IPAddress(ipaddress);
        }

        /// <summary>
        /// Clears every host bit by AND-ing each address byte with the mask byte, giving the lowest
        /// address of the segment.
        /// </summary>
        private IPAddress getNetworkAddress(byte[] IPAddressBytes, byte[] ScopeIDBytes)
        {
            byte[] ipaddress = new byte[IPAddressBytes.Length];
            for (int i = 0; i < ipaddress.Length; i++)
            {
                // Example with a 64-bit mask: bytes 0 to 7 pass through unchanged and bytes 8 to
                // 15 become 0.
                ipaddress[i] = (byte)(IPAddressBytes[i] & ScopeIDBytes[i]);
            }

            return new IPAddress(ipaddress);
        }

        /// <summary>
        /// Masks the other address with the given length and compares the result to this instance's
        /// stored network address, so the two mask lengths need not be equal.
        /// </summary>
        public bool IsInSameNetworkSegment(string IPAddress, int ScopeID)
        {
            // Example: for this instance built from 2001:db8::5 with 64, the text 2001:db8::1 with
            // 48 masks to 2001:db8:: and matches, while 2001:db8:1::1 with 64 does not.
            // IPAddress.Equals compares the address bytes here.
            return getNetworkAddress(getIPAddressBytes(IPAddress), getScopeIDBytes(ScopeID)).Equals(_NetworkAddress);
        }

        /// <summary>
        /// Counts every address under the mask, network and last address included; 64 gives about
        /// 1.8e19 and 126 gives 4.
        /// </summary>
        private double getMaxHostes(int ScopeID)
        {
            return Math.Pow(2, 128 - ScopeID);
        }

        /// <summary>
        /// Produces a 128-character string of binary digits, eight per byte with leading zeros, for
        /// the prefix comparisons in getAddressType.
        /// </summary>
        private string getAddressByteString(byte[] IPAddressBytes)
        {
            string retval = "";

            //Convert IP Address Bytes into binary

            int length = 0;
            for (int i = 0; i < 16; i++)
            {


                // Convert.ToString with base 2 drops leading zeros, so 0x20 gives "100000", which
                // has six characters.
                length = Convert.ToString(IPAddressBytes[i], 2).Length;
                if (length < 8)
                {
                    for (int j = length; j < 8; j++)
                    {
                        retval += "0";
                    }
                }

                // After the padding above, 0x20 is appended as "00100000", so every byte adds
                // exactly eight characters.
                retval += Convert.ToString(IPAddressBytes[i], 2);
            }

            return retval;
        }

        /// <summary>
        /// Tests prefixes of different lengths in a fixed order, and the first match decides.
        /// Example: fe80:: starts with "1111111010" and becomes link-local unicast, 2001:db8::
        /// starts with "001" and becomes global unicast, and ff02:: becomes multicast.
        /// </summary>
        private void getAddressType(string AddressByteString)
        {
            //Byte String Patterns to check IP AddressType
            string unspecified = "00000000";
            string loopback = "0000001";
            string ipv4 = "0000010";
            string global = "001";
            string linklocal = "1111111010";
            string sitelocal = "1111111011";
            string multicast = "11111111";

            // The two ten-bit patterns have a zero as their eighth bit, so they cannot collide
            // with the eight-ones multicast pattern whatever the order of these tests.
            if (AddressByteString.Substring(0, 10).Equals(sitelocal))
            {
                _AddressType = IPAddressType.Unicast;
                _UnicastType = IPUnicastType.Sitelocal;

            }
            else if (AddressByteString.Substring(0, 3).Equals(global))
            {
                // Any address whose first three bits are 001 lands here, which covers the whole
                // range whose first byte is 0x20 to 0x3F.
                _AddressType = IPAddressType.Unicast;
                _UnicastType = IPUnicastType.Global;
            }
            else if (AddressByteString.Substring(0, 8).Equals(multicast))
            {
                // The unicast kind is not set on this branch, so it keeps its default NULL.
                _AddressType = IPAddressType.Multicast;
            }
            else if (AddressByteString.Substring(0, 10).Equals(linklocal))
            {
                // Reached only when the first ten bits are 1111111010, which also means the
                // sitelocal and multicast tests above failed.
                _AddressType = IPAddressType.Unicast;
                _UnicastType = IPUnicastType.Linklocal;
            }

            else if (AddressByteString.Substring(0, 8).Equals(unspecified))
            {
                // An all-zero first byte, as in :: or ::1, is labelled Reserved, and no unicast
                // network or last address is computed for it.
                _AddressType = IPAddressType.Reserved;
            }
            else if (AddressByteString.Substring(0, 7).Equals(ipv4))
            {
                // The 7-bit pattern named ipv4 is labelled IPXAllocation here, and the enum name
                // is used exactly as the code assigns it.
                _AddressType = IPAddressType.IPXAllocation;
            }
            else if (AddressByteString.Substring(0, 7).Equals(loopback))
            {
                // The 7-bit pattern named loopback is labelled NSAPAllocation here, and it can
                // only match when the first byte is 0x02 or 0x03.
                _AddressType = IPAddressType.NSAPAllocation;
            }
            else
            {
                // Everything not matched above, for example 4000:: or fc00::, ends here as
                // Unassigned.
                _AddressType = IPAddressType.Unassigned;
            }
        }

        /// <summary>
        /// Lists the segment from the network address plus one through the last address, for
        /// _MaxHostes minus one entries. Example with mask 126 and network 2001:db8::: the result
        /// is ::1, ::2 and ::3. It reads _NetworkAddress, so it needs an instance whose address
        /// type is Unicast.
        /// </summary>
        public List<IPAddress> getNetworkRange()
        {
            // Guards the list size, so in practice only mask lengths of about 97 or more get past
            // this check.
            if (_MaxHostes - 1 > Array.MaxLength)
                throw new InvalidOperationException("The Network Range has too many Addresses for a List");

            // GetAddressBytes returns a copy, so the in-place increments below do not touch the
            // stored network address.
            byte[] ip = _NetworkAddress.GetAddressBytes();
            // Cannot wrap, because ScopeID is at most 127, which leaves the lowest bit of the
            // network address zero.
            ip[15] += 1;
            List<IPAddress> retval = new List<IPAddress>();
            // Each IPAddress is built from the current contents of ip, and the loop keeps mutating
            // that same array for the next entry.
            retval.Add(new IPAddress(ip));

            //Magic Pyramid

            //no need to check wether it's in same networksegment cause it can't leave the networksegment without leaving range
            for (double i = 1; i < _MaxHostes - 1; i++)
            {
               
                // Adds one to the 16-byte big-endian number: the first branch handles the common
                // case, and each later branch carries into the next more significant byte when all
                // lower bytes are 255, resetting those lower bytes to zero. Example: ...:00ff
                // becomes ...:0100 through the second branch.
                if (ip[15] < 255)
                {
                    ip[15]++;
                }
                else if (ip[15] == 255 && ip[14] < 255)
                {
                    ip[14]++;
                    ip[15] = 0;
                }
                else if (ip[15] == 255 && ip[14] == 255 && ip[13] < 255)
                {
                    ip[13]++;
                    ip[14] = 0;
                    ip[15] = 0;
                }
                else if (ip[15] == 255 && ip[14] == 255 && ip[13] == 255  && ip[12] < 255)
                {
                    ip[12]++;
                    ip[13] = 0;
                    ip[14] = 0;
                    ip[15] = 0;

                }
                else if (ip[15] == 255 && ip[14] == 255 && ip[13] == 255 && ip[12] == 255 && ip[11] < 255)
                {
                    ip[11]++;
                    ip[12] = 0;
                    ip[13] = 0;
                    ip[14] = 0;
                    ip[15] = 0;

                }
                else if (ip[15] == 255 && ip[14] == 255 && ip[13] == 255 && ip[12] == 255 && ip[11] == 255 && ip[10] < 255)
                {
                    ip[10]++;
                    ip[11] = 0;
                    ip[12] = 0;
                    ip[13] = 0;
                    ip[14] = 0;
                    ip[15] = 0;

                }
                else if (ip[15] == 255 && ip[14] == 255 && ip[13] == 255 && ip[12] == 255 && ip[11] == 255 && ip[10] == 255 && ip[9] < 255)
                {
                    ip[9]++;
                    ip[10] = 0;
                    ip[11] = 0;
                    ip[12] = 0;
                    ip[13] = 0;
                    ip[14] = 0;
                    ip[15] = 0;

                }
                else if (ip[15] == 255 && ip[14] == 255 && ip[13] == 255 && ip[12] == 255 && ip[11] == 255 && ip[10] == 255 && ip[9] == 255 && ip[8] < 255)
                {
                    ip[8]++;
                    ip[9] = 0;
                    ip[10] = 0;
                    ip[11] = 0;
                    ip[12] = 0;
                    ip[13] = 0;
                    ip[14] = 0;
                    ip[15] = 0;
                }
                else if (ip[15] == 255 && ip[14] == 255 && ip[13] == 255 && ip[12] == 255 && ip[11] == 255 && ip[10] == 255 && ip[9] == 255 && ip[8] == 255 && ip[7] < 255)
                {
                    ip[7]++;
                    ip[8] = 0;
                    ip[9] = 0;
                    ip[10] = 0;
                    ip[11] = 0;
                    ip[12] = 0;
                    ip[13] = 0;
                    ip[14] = 0;
                    ip[15] = 0;
                }
                else if (ip[15] == 255 && ip[14] == 255 && ip[13] == 255 && ip[12] == 255 && ip[11] == 255 && ip[10] == 255 && ip[9] == 255 && ip[8] == 255 && ip[7] == 255 && ip[6] < 255)
                {
                    ip[6]++;
                    ip[7] = 0;
                    ip[8] = 0;
                    ip[9] = 0;
                    ip[10] = 0;
                    ip[11] = 0;
                    ip[12] = 0;
                    ip[13] = 0;
                    ip[14] = 0;
                    ip[15] = 0;
                }
                else if (ip[15] == 255 && ip[14] == 255 && ip[13] == 255 && ip[12] == 255 && ip[11] == 255 && ip[10] == 255 && ip[9] == 255 && ip[8] == 255 && ip[7] == 255 && ip[6] == 255 && ip[5] < 255)
                {
                    ip[5]++;
                    ip[6] = 0;
                    ip[7] = 0;
                    ip[8] = 0;
                    ip[9] = 0;
                    ip[10] = 0;
                    ip[11] = 0;
                    ip[12] = 0;
                    ip[13] = 0;
                    ip[14] = 0;
                    ip[15] = 0;
                }
                else if (ip[15] == 255 && ip[14] == 255 && ip[13] == 255 && ip[12] == 255 && ip[11] == 255 && ip[10] == 255 && ip[9] == 255 && ip[8] == 255 && ip[7] == 255 && ip[6] == 255 && ip[5] == 255 && ip[4] < 255)
                {
                    ip[4]++;
                    ip[5] = 0;
                    ip[6] = 0;
                    ip[7] = 0;
                    ip[8] = 0;
                    ip[9] = 0;
                    ip[10] = 0;
                    ip[11] = 0;
                    ip[12] = 0;
                    ip[13] = 0;
                    ip[14] = 0;
                    ip[15] = 0;
                }
                else if (ip[15] == 255 && ip[14] == 255 && ip[13] == 255 && ip[12] == 255 && ip[11] == 255 && ip[10] == 255 && ip[9] == 255 && ip[8] == 255 && ip[7] == 255 && ip[6] == 255 && ip[5] == 255 && ip[4] == 255 && ip[3] < 255)
                {
                    ip[3]++;
                    ip[4] = 0;
                    ip[5] = 0;
                    ip[6] = 0;
                    ip[7] = 0;
                    ip[8] = 0;
                    ip[9] = 0;
                    ip[10] = 0;
                    ip[11] = 0;
                    ip[12] = 0;
                    ip[13] = 0;
                    ip[14] = 0;
                    ip[15] = 0;
                }
                else if (ip[15] == 255 && ip[14] == 255 && ip[13] == 255 && ip[12] == 255 && ip[11] == 255 && ip[10] == 255 && ip[9] == 255 && ip[8] == 255 && ip[7] == 255 && ip[6] == 255 && ip[5] == 255 && ip[4] == 255 && ip[3] == 255 && ip[2] < 255)
                {
                    ip[2]++;
                    ip[3] = 0;
                    ip[4] = 0;
                    ip[5] = 0;
                    ip[6] = 0;
                    ip[7] = 0;
                    ip[8] = 0;
                    ip[9] = 0;
                    ip[10] = 0;
                    ip[11] = 0;
                    ip[12] = 0;
                    ip[13] = 0;
                    ip[14] = 0;
                    ip[15] = 0;
                }
                else if (ip[15] == 255 && ip[14] == 255 && ip[13] == 255 && ip[12] == 255 && ip[11] == 255 && ip[10] == 255 && ip[9] == 255 && ip[8] == 255 && ip[7] == 255 && ip[6] == 255 && ip[5] == 255 && ip[4] == 255 && ip[3] == 255 && ip[2] == 255 && ip[1] < 255)
                {
                    ip[1]++;
                    ip[2] = 0;
                    ip[3] = 0;
                    ip[4] = 0;
                    ip[5] = 0;
                    ip[6] = 0;
                    ip[7] = 0;
                    ip[8] = 0;
                    ip[9] = 0;
                    ip[10] = 0;
                    ip[11] = 0;
                    ip[12] = 0;
                    ip[13] = 0;
                    ip[14] = 0;
                    ip[15] = 0;
                }
                else if (ip[15] == 255 && ip[14] == 255 && ip[13] == 255 && ip[12] == 255 && ip[11] == 255 && ip[10] == 255 && ip[9] == 255 && ip[8] == 255 && ip[7] == 255 && ip[6] == 255 && ip[5] == 255 && ip[4] == 255 && ip[3] == 255 && ip[2] == 255 && ip[1] == 255 && ip[0] < 255)
                {
                    ip[0]++;
                    ip[1] = 0;
                    ip[2] = 0;
                    ip[3] = 0;
                    ip[4] = 0;
                    ip[5] = 0;
                    ip[6] = 0;
                    ip[7] = 0;
                    ip[8] = 0;
                    ip[9] = 0;
                    ip[10] = 0;
                    ip[11] = 0;
                    ip[12] = 0;
                    ip[13] = 0;
                    ip[14] = 0;
                    ip[15] = 0;
                }
                else
                {
                    // Reached only when all sixteen bytes are 255, where one more step would wrap
                    // the whole address.
                    throw new ArgumentOutOfRangeException();
                }
                
                
                // Loop runs for i = 1 up to _MaxHostes minus 2, adding one address per step after
                // the first; with mask 127 it never runs and the list holds only network plus one.
                retval.Add(new IPAddress(ip));
            }
            return retval;
        }

        /// <summary>
        /// Walks Count consecutive addresses from FirstAddress. Every address after the first is
        /// checked against this instance's segment, and the walk throws instead of returning a
        /// partial list. A Count of 1 or less returns a list holding just FirstAddress.
        /// </summary>
        public List<IPAddress> getNetworkRange(IPAddress FirstAddress, int Count)
        {
            // Count is compared to the full address count of the segment, network and last address
            // included.
            if (Count > _MaxHostes)
                throw new ArgumentOutOfRangeException("Count");

            // Works on a copy of the bytes, so FirstAddress itself is not modified by the
            // increments below.
            byte[] ip = FirstAddress.GetAddressBytes();
            List<IPAddress> retval = new List<IPAddress>();
            // FirstAddress is added without the segment check that later addresses go through.
            retval.Add(new IPAddress(ip));

            //Magic Pyramid
            for (double i = 1; i < Count; i++)
            {
                // Same carry increment as in getNetworkRange(): bump the lowest byte below 255 and
                // zero every byte after it.
                if (ip[15] < 255)
                {
                    ip[15]++;
                }
                else if (ip[15] == 255 && ip[14] < 255)
                {
                    ip[14]++;
                    ip[15] = 0;
                }
                else if (ip[15] == 255 && ip[14] == 255 && ip[13] < 255)
                {
                    ip[13]++;
                    ip[14] = 0;
                    ip[15] = 0;
                }
                else if (ip[15] == 255 && ip[14] == 255 && ip[13] == 255 && ip[12] < 255)
                {
                    ip[12]++;
                    ip[13] = 0;
                    ip[14] = 0;
                    ip[15] = 0;

                }
                else if (ip[15] == 255 && ip[14] == 255 && ip[13] == 255 && ip[12] == 255 && ip[11] < 255)
                {
                    ip[11]++;
                    ip[12] = 0;
                    ip[13] = 0;
                    ip[14] = 0;
                    ip[15] = 0;

                }
                else if (ip[15] == 255 && ip[14] == 255 && ip[13] == 255 && ip[12] == 255 && ip[11] == 255 && ip[10] < 255)
                {
                    ip[10]++;
                    ip[11] = 0;
                    ip[12] = 0;
                    ip[13] = 0;
                    ip[14] = 0;
                    ip[15] = 0;

                }
                else if (ip[15] == 255 && ip[14] == 255 && ip[13] == 255 && ip[12] == 255 && ip[11] == 255 && ip[10] == 255 && ip[9] < 255)
                {
                    ip[9]++;
                    ip[10] = 0;
                    ip[11] = 0;
                    ip[12] = 0;
                    ip[13] = 0;
                    ip[14] = 0;
                    ip[15] = 0;

                }
                else if (ip[15] == 255 && ip[14] == 255 && ip[13] == 255 && ip[12] == 255 && ip[11] == 255 && ip[10] == 255 && ip[9] == 255 && ip[8] < 255)
                {
                    ip[8]++;
                    ip[9] = 0;
                    ip[10] = 0;
                    ip[11] = 0;
                    ip[12] = 0;
                    ip[13] = 0;
                    ip[14] = 0;
                    ip[15] = 0;
                }
                else if (ip[15] == 255 && ip[14] == 255 && ip[13] == 255 && ip[12] == 255 && ip[11] == 255 && ip[10] == 255 && ip[9] == 255 && ip[8] == 255 && ip[7] < 255)
                {
                    ip[7]++;
                    ip[8] = 0;
                    ip[9] = 0;
                    ip[10] = 0;
                    ip[11] = 0;
                    ip[12] = 0;
                    ip[13] = 0;
                    ip[14] = 0;
                    ip[15] = 0;
                }
                else if (ip[15] == 255 && ip[14] == 255 && ip[13] == 255 && ip[12] == 255 && ip[11] == 255 && ip[10] == 255 && ip[9] == 255 && ip[8] == 255 && ip[7] == 255 && ip[6] < 255)
                {
                    ip[6]++;
                    ip[7] = 0;
                    ip[8] = 0;
                    ip[9] = 0;
                    ip[10] = 0;
                    ip[11] = 0;
                    ip[12] = 0;
                    ip[13] = 0;
                    ip[14] = 0;
                    ip[15] = 0;
                }
                else if (ip[15] == 255 && ip[14] == 255 && ip[13] == 255 && ip[12] == 255 && ip[11] == 255 && ip[10] == 255 && ip[9] == 255 && ip[8] == 255 && ip[7] == 255 && ip[6] == 255 && ip[5] < 255)
                {
                    ip[5]++;
                    ip[6] = 0;
                    ip[7] = 0;
                    ip[8] = 0;
                    ip[9] = 0;
                    ip[10] = 0;
                    ip[11] = 0;
                    ip[12] = 0;
                    ip[13] = 0;
                    ip[14] = 0;
                    ip[15] = 0;
                }
                else if (ip[15] == 255 && ip[14] == 255 && ip[13] == 255 && ip[12] == 255 && ip[11] == 255 && ip[10] == 255 && ip[9] == 255 && ip[8] == 255 && ip[7] == 255 && ip[6] == 255 && ip[5] == 255 && ip[4] < 255)
                {
                    ip[4]++;
                    ip[5] = 0;
                    ip[6] = 0;
                    ip[7] = 0;
                    ip[8] = 0;
                    ip[9] = 0;
                    ip[10] = 0;
                    ip[11] = 0;
                    ip[12] = 0;
                    ip[13] = 0;
                    ip[14] = 0;
                    ip[15] = 0;
                }
                else if (ip[15] == 255 && ip[14] == 255 && ip[13] == 255 && ip[12] == 255 && ip[11] == 255 && ip[10] == 255 && ip[9] == 255 && ip[8] == 255 && ip[7] == 255 && ip[6] == 255 && ip[5] == 255 && ip[4] == 255 && ip[3] < 255)
                {
                    ip[3]++;
                    ip[4] = 0;
                    ip[5] = 0;
                    ip[6] = 0;
                    ip[7] = 0;
                    ip[8] = 0;
                    ip[9] = 0;
                    ip[10] = 0;
                    ip[11] = 0;
                    ip[12] = 0;
                    ip[13] = 0;
                    ip[14] = 0;
                    ip[15] = 0;
                }
                else if (ip[15] == 255 && ip[14] == 255 && ip[13] == 255 && ip[12] == 255 && ip[11] == 255 && ip[10] == 255 && ip[9] == 255 && ip[8] == 255 && ip[7] == 255 && ip[6] == 255 && ip[5] == 255 && ip[4] == 255 && ip[3] == 255 && ip[2] < 255)
                {
                    ip[2]++;
                    ip[3] = 0;
                    ip[4] = 0;
                    ip[5] = 0;
                    ip[6] = 0;
                    ip[7] = 0;
                    ip[8] = 0;
                    ip[9] = 0;
                    ip[10] = 0;
                    ip[11] = 0;
                    ip[12] = 0;
                    ip[13] = 0;
                    ip[14] = 0;
                    ip[15] = 0;
                }
                else if (ip[15] == 255 && ip[14] == 255 && ip[13] == 255 && ip[12] == 255 && ip[11] == 255 && ip[10] == 255 && ip[9] == 255 && ip[8] == 255 && ip[7] == 255 && ip[6] == 255 && ip[5] == 255 && ip[4] == 255 && ip[3] == 255 && ip[2] == 255 && ip[1] < 255)
                {
                    ip[1]++;
                    ip[2] = 0;
                    ip[3] = 0;
                    ip[4] = 0;
                    ip[5] = 0;
                    ip[6] = 0;
                    ip[7] = 0;
                    ip[8] = 0;
                    ip[9] = 0;
                    ip[10] = 0;
                    ip[11] = 0;
                    ip[12] = 0;
                    ip[13] = 0;
                    ip[14] = 0;
                    ip[15] = 0;
                }
                else if (ip[15] == 255 && ip[14] == 255 && ip[13] == 255 && ip[12] == 255 && ip[11] == 255 && ip[10] == 255 && ip[9] == 255 && ip[8] == 255 && ip[7] == 255 && ip[6] == 255 && ip[5] == 255 && ip[4] == 255 && ip[3] == 255 && ip[2] == 255 && ip[1] == 255 && ip[0] < 255)
                {
                    ip[0]++;
                    ip[1] = 0;
                    ip[2] = 0;
                    ip[3] = 0;
                    ip[4] = 0;
                    ip[5] = 0;
                    ip[6] = 0;
                    ip[7] = 0;
                    ip[8] = 0;
                    ip[9] = 0;
                    ip[10] = 0;
                    ip[11] = 0;
                    ip[12] = 0;
                    ip[13] = 0;
                    ip[14] = 0;
                    ip[15] = 0;
                }
                else
                {
                    // Thrown when FirstAddress plus the steps so far already equals the all-ones
                    // address.
                    throw new ArgumentOutOfRangeException();
                }

                // Built from the current bytes before the next iteration mutates ip again.
                IPAddress ipaddr = new IPAddress(ip);
                // Round-trips through text, so each step parses the string again and re-derives
                // the mask from _ScopeID. Example: with 2001:db8::/126 and FirstAddress
                // 2001:db8::2, the step to ::3 passes and the step to ::4 fails.
                if (IsInSameNetworkSegment(ipaddr.ToString(), _ScopeID))
                {
                    retval.Add(ipaddr);
                }
                else
                {
                    // A walk that would leave the segment throws here, so callers get either all
                    // Count addresses or an exception.
                    throw new ArgumentOutOfRangeException("Count");
                }
            }
            return retval;
        }
    }
}
