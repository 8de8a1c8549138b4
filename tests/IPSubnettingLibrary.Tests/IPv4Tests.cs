/*
 * xUnit tests that pin down the IPv4 subnet arithmetic on a /28 block and a /23 block. The tests
 * cover the network, broadcast, prefix and host count; refusal of malformed addresses and masks;
 * subnet membership; and the three getNetworkRange overloads (all hosts, first-to-last,
 * first-plus-count). xUnit builds a new class instance per test, so no test sees changes made to
 * the shared field by another.
 */
using System;
using System.Net;
using Xunit;

namespace IPSubnettingLibrary.Tests
{
    public class IPv4Tests
    {
        /// <summary>
        /// 77 AND 240 gives network .64, and .64 + 15 gives broadcast .79; a /28 has 16 addresses,
        /// minus network and broadcast, so 14 hosts.
        /// </summary>
        IPv4 _Subnet = new IPv4("192.168.1.77", "255.255.255.240");

        [Fact]
        public void Constructor_ComputesNetworkBroadcastPrefixAndHosts()
        {
            Assert.Equal(IPAddress.Parse("192.168.1.64"), _Subnet.NetworkAddress);
            Assert.Equal(IPAddress.Parse("192.168.1.79"), _Subnet.BroadcastAddress);
            Assert.Equal(28, _Subnet.SubnetmaskInt);
            Assert.Equal(14, _Subnet.MaxHostes);
        }

        /// <summary>
        /// The cases are an octet above 255, a non-contiguous mask, a mask octet (241) that is not
        /// a run of leading ones, and an IPv6 address.
        /// </summary>
        [Theory]
        [InlineData("192.168.1.300", "255.255.255.0")]
        [InlineData("192.168.1.77", "255.0.255.0")]
        [InlineData("192.168.1.77", "255.241.0.0")]
        [InlineData("2001:db8::1", "255.255.255.0")]
        public void Constructor_RefusesBadInput(string address, string mask)
        {
            Assert.Throws<ArgumentException>(() => new IPv4(address, mask));
        }

        /// <summary>
        /// .79 is the broadcast of .64/28 and still counts as inside it, while .80 starts the next
        /// block.
        /// </summary>
        [Fact]
        public void IsInSameSubnet_ComparesNetworkAddresses()
        {
            Assert.True(_Subnet.IsInSameSubnet("192.168.1.79", "255.255.255.240"));
            Assert.False(_Subnet.IsInSameSubnet("192.168.1.80", "255.255.255.240"));
        }

        /// <summary>
        /// The full range excludes the network and broadcast addresses, giving .65 through .78, and
        /// a /32 gives an empty array.
        /// </summary>
        [Fact]
        public void GetNetworkRange_ListsAllHosts()
        {
            IPAddress[] range = _Subnet.getNetworkRange();

            Assert.Equal(14, range.Length);
            Assert.Equal(IPAddress.Parse("192.168.1.65"), range[0]);
            Assert.Equal(IPAddress.Parse("192.168.1.78"), range[13]);
            Assert.Empty(new IPv4("10.0.0.1", "255.255.255.255").getNetworkRange());
        }

        [Fact]
        public void GetNetworkRangeFirstLast_RunsAcrossAnOctet()
        {
            IPv4 subnet = new IPv4("10.20.30.40", "255.255.254.0");

            IPAddress[] range = subnet.getNetworkRange(IPAddress.Parse("10.20.30.253"), IPAddress.Parse("10.20.31.1"));

            Assert.Equal(new[] { "10.20.30.253", "10.20.30.254", "10.20.30.255", "10.20.31.0", "10.20.31.1" }, Array.ConvertAll(range, a => a.ToString()));
        }

        [Fact]
        public void GetNetworkRangeFirstLast_SameAddressGivesOne()
        {
            IPAddress[] range = _Subnet.getNetworkRange(IPAddress.Parse("192.168.1.70"), IPAddress.Parse("192.168.1.70"));

            Assert.Equal(new[] { IPAddress.Parse("192.168.1.70") }, range);
        }

        /// <summary>
        /// The first case gives last before first; the second gives a last address (.80) beyond the
        /// broadcast .79.
        /// </summary>
        [Theory]
        [InlineData("192.168.1.70", "192.168.1.66")]
        [InlineData("192.168.1.70", "192.168.1.80")]
        public void GetNetworkRangeFirstLast_RefusesReversedOrOutside(string first, string last)
        {
            Assert.Throws<ArgumentException>(() => _Subnet.getNetworkRange(IPAddress.Parse(first), IPAddress.Parse(last)));
        }

        /// <summary>
        /// The count includes the starting address, so 3 from .70 ends at .72.
        /// </summary>
        [Fact]
        public void GetNetworkRangeCount_ListsCountAddresses()
        {
            IPAddress[] range = _Subnet.getNetworkRange(IPAddress.Parse("192.168.1.70"), 3);

            Assert.Equal(new[] { "192.168.1.70", "192.168.1.71", "192.168.1.72" }, Array.ConvertAll(range, a => a.ToString()));
        }

        /// <summary>
        /// 15 exceeds the 14 hosts; 4 from .77 would reach .80, past the subnet.
        /// </summary>
        [Theory]
        [InlineData("192.168.1.65", 15)]
        [InlineData("192.168.1.77", 4)]
        public void GetNetworkRangeCount_RefusesCountAboveHostsOrPastSubnet(string first, int count)
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => _Subnet.getNetworkRange(IPAddress.Parse(first), count));
        }
    }
}
