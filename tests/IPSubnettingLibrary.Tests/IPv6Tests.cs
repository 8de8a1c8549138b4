/*
 * xUnit tests for the IPv6 segment class, mostly on 2001:db8::1234/120. They check the network and
 * last address, the host count, and classification into address and unicast types. They also cover
 * refused input, segment membership, and the full-range and count-based getNetworkRange calls,
 * including carrying across a byte.
 */
using System;
using System.Net;
using Xunit;

namespace IPSubnettingLibrary.Tests
{
    public class IPv6Tests
    {
        /// <summary>
        /// A /120 clears the low 8 bits, so the network is ::1200 and the last address is ::12ff.
        /// </summary>
        IPv6 _Segment = new IPv6("2001:db8::1234", 120);

        [Fact]
        public void Constructor_ComputesNetworkLastHostsAndType()
        {
            Assert.Equal(IPAddress.Parse("2001:db8::1200"), _Segment.NetworkAddress);
            Assert.Equal(IPAddress.Parse("2001:db8::12ff"), _Segment.LastAddress);
            // Unlike the IPv4 count, nothing is subtracted: 2^8 = 256.
            Assert.Equal(256, _Segment.MaxHostes);
            Assert.Equal(IPv6.IPAddressType.Unicast, _Segment.AddressType);
            Assert.Equal(IPv6.IPUnicastType.Global, _Segment.UnicastType);
        }

        /// <summary>
        /// Each row pairs a leading prefix with its classification; non-unicast types report
        /// UnicastType NULL.
        /// </summary>
        [Theory]
        [InlineData("fe80::1", IPv6.IPAddressType.Unicast, IPv6.IPUnicastType.Linklocal)]
        [InlineData("fec0::1", IPv6.IPAddressType.Unicast, IPv6.IPUnicastType.Sitelocal)]
        [InlineData("ff02::1", IPv6.IPAddressType.Multicast, IPv6.IPUnicastType.NULL)]
        [InlineData("::1", IPv6.IPAddressType.Reserved, IPv6.IPUnicastType.NULL)]
        [InlineData("400::1", IPv6.IPAddressType.IPXAllocation, IPv6.IPUnicastType.NULL)]
        [InlineData("200::1", IPv6.IPAddressType.NSAPAllocation, IPv6.IPUnicastType.NULL)]
        [InlineData("4000::1", IPv6.IPAddressType.Unassigned, IPv6.IPUnicastType.NULL)]
        public void Constructor_TellsAddressType(string address, IPv6.IPAddressType addressType, IPv6.IPUnicastType unicastType)
        {
            IPv6 segment = new IPv6(address, 64);

            Assert.Equal(addressType, segment.AddressType);
            Assert.Equal(unicastType, segment.UnicastType);
        }

        /// <summary>
        /// The cases are a prefix of 128 and a non-hex digit in the address.
        /// </summary>
        [Theory]
        [InlineData("2001:db8::1", 128)]
        [InlineData("2001:db8::g", 64)]
        public void Constructor_RefusesBadInput(string address, int prefix)
        {
            Assert.Throws<ArgumentException>(() => new IPv6(address, prefix));
        }

        [Fact]
        public void IsInSameNetworkSegment_ComparesNetworkAddresses()
        {
            Assert.True(_Segment.IsInSameNetworkSegment("2001:db8::12ff", 120));
            Assert.False(_Segment.IsInSameNetworkSegment("2001:db8::1300", 120));
        }

        /// <summary>
        /// The listing skips the network address but ends at the last address itself, so a /120
        /// yields 255 entries. A /64 segment throws InvalidOperationException instead of listing.
        /// </summary>
        [Fact]
        public void GetNetworkRange_EndsAtLastAddress()
        {
            var range = _Segment.getNetworkRange();

            Assert.Equal(255, range.Count);
            Assert.Equal(IPAddress.Parse("2001:db8::1201"), range[0]);
            Assert.Equal(IPAddress.Parse("2001:db8::12ff"), range[254]);
            Assert.Throws<InvalidOperationException>(() => new IPv6("2001:db8::1", 64).getNetworkRange());
        }

        /// <summary>
        /// ::1:fe plus 4 steps through 0xfe and 0xff, then carries into the next byte to give 0x100
        /// and 0x101.
        /// </summary>
        [Fact]
        public void GetNetworkRangeCount_RunsAcrossAByte()
        {
            IPv6 segment = new IPv6("2001:db8::1:ffff", 112);

            var range = segment.getNetworkRange(IPAddress.Parse("2001:db8::1:fe"), 4);

            Assert.Equal(new[] { "2001:db8::1:fe", "2001:db8::1:ff", "2001:db8::1:100", "2001:db8::1:101" }, range.ConvertAll(a => a.ToString()));
        }

        /// <summary>
        /// ::12fe plus 3 would reach ::1300, outside the segment; 257 exceeds the 256 addresses.
        /// </summary>
        [Theory]
        [InlineData("2001:db8::12fe", 3)]
        [InlineData("2001:db8::1201", 257)]
        public void GetNetworkRangeCount_RefusesCountPastSegmentOrAboveHosts(string first, int count)
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => _Segment.getNetworkRange(IPAddress.Parse(first), count));
        }
    }
}
