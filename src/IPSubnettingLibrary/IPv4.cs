/*
 * Computes IPv4 subnet facts from an address string and a dotted mask string, and lists addresses
 * inside that subnet. The constructor parses both strings into byte arrays and checks that the
 * mask is a run of one bits followed by zeros. It then derives the prefix length and usable host
 * count, and combines the bytes into network and broadcast addresses that are cached in fields.
 * IsInSameSubnet compares another address's network address against the stored one. The three
 * getNetworkRange overloads walk addresses upward with octet carry; two of them use IsInSameSubnet
 * with the original mask string as their membership test.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace IPSubnettingLibrary
{
    public class IPv4
    {
        /// <summary>
        /// Raw constructor inputs; the mask string is passed back into IsInSameSubnet by the range
        /// methods.
        /// </summary>
        string _GivenIPAddress;
        string _GivenSubnetmask;

        /// <summary>
        /// Byte forms of the inputs; the mask bytes have already passed the contiguous-ones check
        /// in getSubnetmaskBytes.
        /// </summary>
        byte[] _IPAddressBytes;
        byte[] _SubnetmaskBytes;

        IPAddress _BroadcastAddress;
        IPAddress _NetworkAddress;

        int _SubnetmaskInt;
        int _MaxHostes;

        public IPAddress BroadcastAddress
        {
            get { return _BroadcastAddress; }
        }

        public IPAddress NetworkAddress
        {
            get { return _NetworkAddress; }
        }

        public string GivenIPAddress
        {
            get { return _GivenIPAddress; }
        }

        public string GivenSubnetmask
        {
            get { return _GivenSubnetmask; }
        }

        public int SubnetmaskInt
        {
            get { return _SubnetmaskInt; }
        }

        public int MaxHostes
        {
            get { return _MaxHostes; }
        }

        /// <summary>
        /// Throws ArgumentException when either string does not parse, when the mask is not
        /// contiguous, or when the address and mask byte counts differ; on success every property
        /// is set.
        /// </summary>
        public IPv4(string IPAddress, string Subnetmask)
        {
            this._GivenIPAddress = IPAddress;
            this._GivenSubnetmask = Subnetmask;

            this._IPAddressBytes = getIPAddressBytes(this._GivenIPAddress);
            this._SubnetmaskBytes = getSubnetmaskBytes(this._GivenSubnetmask);

            this._SubnetmaskInt = getSubnetmaskInInt(this._SubnetmaskBytes);
            this._MaxHostes = getMaxHostes(this._SubnetmaskInt);

            // This check must run before the two byte-wise combinations below, which index the
            // mask bytes by the address's length.
            if (this._IPAddressBytes.Length != this._SubnetmaskBytes.Length)
                throw new ArgumentException("Lengths of IP Address and Subnetmask do not match");

            this._BroadcastAddress = getBroadcastAddress(this._IPAddressBytes, this._SubnetmaskBytes);
            this._NetworkAddress = getNetworkAddress(this._IPAddressBytes, this._SubnetmaskBytes);
        }

        byte[] getIPAddressBytes(string IPAddress)
        {
            try
            {
                // Any parse failure, including null or malformed text, is rethrown as
                // ArgumentException with one uniform message.
                return System.Net.IPAddress.Parse(IPAddress).GetAddressBytes();
            }
            catch
            {
                throw new ArgumentException("The given String is not an IP Address");
            }
        }

        byte[] getSubnetmaskBytes(string Subnetmask)
        {
            try
            {
                byte[] subnetmaskBytes = System.Net.IPAddress.Parse(Subnetmask).GetAddressBytes();
                // Zero turns true at the first byte that is not 255; after that only 0 bytes are
                // accepted.
                bool Zero = false;

                for (int i = 0; i < subnetmaskBytes.Length; i++)
                {
                    // A non-255 byte is accepted as the boundary when its inverse has only low one
                    // bits: 192 inverts to 63, and 63 & 64 is 0, so it passes; 160 inverts to 95,
                    // and 95 & 96 is 64, so it throws. A 0 byte also passes as the boundary, since
                    // 255 & 256 is 0.
                    if (subnetmaskBytes[i] == 255 && !Zero)
                    { }
                    else if (!Zero && ((subnetmaskBytes[i] ^ 255) & ((subnetmaskBytes[i] ^ 255) + 1)) == 0)
                        Zero = true;
                    else if (subnetmaskBytes[i] == 0 && Zero)
                    { }
                    else
                        throw new ArgumentException();
                }

                return subnetmaskBytes;
            }
            catch
            {
                // The bare ArgumentException thrown inside the loop is caught here as well and
                // replaced with this message.
                throw new ArgumentException("The given String is not an Subnetmask");
            }
        }

        IPAddress getBroadcastAddress(byte[] IPAddressBytes, byte[] SubnetmaskBytes)
        {
            byte[] broadcastBytes = new byte[IPAddressBytes.Length];

            for (int i = 0; i < broadcastBytes.Length; i++)
            {
                broadcastBytes[i] = (byte)(IPAddressBytes[i] | (SubnetmaskBytes[i] ^ 255));
            }

            return new IPAddress(broadcastBytes);
        }

        IPAddress getNetworkAddress(byte[] IPAddressBytes, byte[] SubnetmaskBytes)
        {
            byte[] networkBytes = new byte[IPAddressBytes.Length];

            for (int i = 0; i < networkBytes.Length; i++)
            {
                networkBytes[i] = (byte)(IPAddressBytes[i] & SubnetmaskBytes[i]);
            }

            return new IPAddress(networkBytes);
        }

        public bool IsInSameSubnet(string IPAddress, string Subnetmask)
        {
            // The other address is masked with the mask passed in, not this instance's, and the
            // result is compared by value with the stored network address; unparsable strings
            // throw ArgumentException.
            return getNetworkAddress(getIPAddressBytes(IPAddress), getSubnetmaskBytes(Subnetmask)).Equals(this._NetworkAddress);
        }

        int getSubnetmaskInInt(byte[] SubnetmaskBytes)
        {
            string bits = System.Convert.ToString(SubnetmaskBytes[0], 2);
            bits += System.Convert.ToString(SubnetmaskBytes[1], 2);
            bits += System.Convert.ToString(SubnetmaskBytes[2], 2);
            bits += System.Convert.ToString(SubnetmaskBytes[3], 2);

            int toReturn = bits.Length;

            for (int i = 0; i < bits.Length; i++)
            {
                if (bits[i] == '0')
                    toReturn--;
            }

            return toReturn;
        }

        int getMaxHostes(int SubnetmaskInt)
        {
            // Subtracts the network and broadcast addresses; /31 gives 0, and /32 gives -1, which
            // Math.Max clamps to 0.
            return Math.Max(0, (int)Math.Pow(2, 32 - SubnetmaskInt) - 2);
        }

        public IPAddress[] getNetworkRange()
        {
            byte[] networkBytes = this._NetworkAddress.GetAddressBytes();
            int one = networkBytes[0];
            int two = networkBytes[1];
            int three = networkBytes[2];
            int four = networkBytes[3];

            // four can reach 256 here only for a /32 mask, where MaxHostes is 0 and the value is
            // never parsed.
            four++;

            IPAddress[] toReturn = new IPAddress[this._MaxHostes];
            if (this._MaxHostes > 0)
                toReturn[0] = System.Net.IPAddress.Parse(one + "." + two + "." + three + "." + four);

            for (int i = 1; i < this._MaxHostes; i++)
            {
                if (four < 255)
                    four++;
                else if (four == 255 && three < 255)
                {
                    three++;
                    four = 0;
                }
                else if (four == 255 && three == 255 && two < 255)
                {
                    two++;
                    three = 0;
                    four = 0;
                }
                else if (four == 255 && three == 255 && two == 255 && one < 255)
                {
                    one++;
                    two = 0;
                    three = 0;
                    four = 0;
                }
                else
                    throw new ArgumentOutOfRangeException();

                toReturn[i] = System.Net.IPAddress.Parse(one + "." + two + "." + three + "." + four);
            }

            return toReturn;
        }

        /// <summary>
        /// Returns every address from FirstAddress to LastAddress inclusive. Both must have this
        /// instance's network address under the stored mask; only the network part is compared, so
        /// the network and broadcast addresses themselves are accepted.
        /// </summary>
        public IPAddress[] getNetworkRange(IPAddress FirstAddress, IPAddress LastAddress)
        {
            if (!(this.IsInSameSubnet(FirstAddress.ToString(), this._GivenSubnetmask) && this.IsInSameSubnet(LastAddress.ToString(), this._GivenSubnetmask)))
                throw new ArgumentException("The given IP Addresses are not in the same Subnet how the master IP");

            byte[] firstBytes = FirstAddress.GetAddressBytes();
            byte[] lastBytes = LastAddress.GetAddressBytes();
            bool EndIPIsFirst = false;

            // Compares octet by octet from the most significant. If first is below last, the walk
            // proceeds; if they are equal, EndIPIsFirst is set and a one-element array results; if
            // first is above last, ArgumentException is thrown.
            if (firstBytes[0] < lastBytes[0])
            { }
            else if (firstBytes[0] == lastBytes[0] && firstBytes[1] < lastBytes[1])
            { }
            else if (firstBytes[0] == lastBytes[0] && firstBytes[1] == lastBytes[1] && firstBytes[2] < lastBytes[2])
            { }
            else if (firstBytes[0] == lastBytes[0] && firstBytes[1] == lastBytes[1] && firstBytes[2] == lastBytes[2] && firstBytes[3] < lastBytes[3])
            { }
            else if (firstBytes[0] == lastBytes[0] && firstBytes[1] == lastBytes[1] && firstBytes[2] == lastBytes[2] && firstBytes[3] == lastBytes[3])
                EndIPIsFirst = true;
            else
                throw new ArgumentException();

            int one = firstBytes[0];
            int two = firstBytes[1];
            int three = firstBytes[2];
            int four = firstBytes[3];

            int oneEnd = lastBytes[0];
            int twoEnd = lastBytes[1];
            int threeEnd = lastBytes[2];
            int fourEnd = lastBytes[3];

            List<IPAddress> toReturn = new List<IPAddress>();
            toReturn.Add(System.Net.IPAddress.Parse(one + "." + two + "." + three + "." + four));

            if (!EndIPIsFirst)
            {
                bool Calculate = true;

                while (Calculate)
                {
                    if (four < 255)
                        four++;
                    else if (four == 255 && three < 255)
                    {
                        three++;
                        four = 0;
                    }
                    else if (four == 255 && three == 255 && two < 255)
                    {
                        two++;
                        three = 0;
                        four = 0;
                    }
                    else if (four == 255 && three == 255 && two == 255 && one < 255)
                    {
                        one++;
                        two = 0;
                        three = 0;
                        four = 0;
                    }
                    else
                        throw new ArgumentOutOfRangeException();

                    toReturn.Add(System.Net.IPAddress.Parse(one + "." + two + "." + three + "." + four));

                    if (one == oneEnd && two == twoEnd && three == threeEnd && four == fourEnd)
                        Calculate = false;
                }
            }

            return toReturn.ToArray();
        }

        public IPAddress[] getNetworkRange(IPAddress FirstAddress, int Count)
        {
            if (!(Count <= this._MaxHostes))
                throw new ArgumentOutOfRangeException("Count", "");

            byte[] firstBytes = FirstAddress.GetAddressBytes();

            int one = firstBytes[0];
            int two = firstBytes[1];
            int three = firstBytes[2];
            int four = firstBytes[3];

            IPAddress[] toReturn = new IPAddress[Count];
            toReturn[0] = System.Net.IPAddress.Parse(one + "." + two + "." + three + "." + four);

            for (int i = 1; i < Count; i++)
            {
                if (four < 255)
                    four++;
                else if (four == 255 && three < 255)
                {
                    three++;
                    four = 0;
                }
                else if (four == 255 && three == 255 && two < 255)
                {
                    two++;
                    three = 0;
                    four = 0;
                }
                else if (four == 255 && three == 255 && two == 255 && one < 255)
                {
                    one++;
                    two = 0;
                    three = 0;
                    four = 0;
                }
                else
                    throw new ArgumentOutOfRangeException();

                // The address is built as text so it can be tested with IsInSameSubnet before it
                // is parsed into the result.
                string IP = one + "." + two + "." + three + "." + four;

                if (this.IsInSameSubnet(IP, this._GivenSubnetmask))
                    toReturn[i] = System.Net.IPAddress.Parse(IP);
                else
                    throw new ArgumentOutOfRangeException("Count", "");
            }

            return toReturn;
        }
    }
}
