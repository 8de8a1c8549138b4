/*
 * A command-line tool that describes the subnet an address belongs to. It takes an address and
 * either a dotted mask or a prefix length, and an optional third address to compare against. Input
 * is treated as IPv6 only when the address contains a colon and the second argument parses as an
 * integer; anything else goes to IPv4. Bad input in either branch surfaces as an
 * ArgumentException, which is printed and turned into exit code 1.
 */
using System;
using System.Net;
using IPSubnettingLibrary;

namespace SubnetCalculator
{
    class Program
    {
        static int Main(string[] args)
        {
            // At least an address and a mask or prefix are needed; fewer arguments print usage and
            // exit with 1 before any parsing.
            if (args.Length < 2)
            {
                Console.WriteLine("usage: SubnetCalculator ADDRESS MASK|PREFIX [OTHER]");
                return 1;
            }

            try
            {
                int prefix;
                // An IPv6 address with a non-numeric second argument falls through to the IPv4
                // branch, which rejects the IPv6 text with an ArgumentException.
                if (args[0].Contains(':') && int.TryParse(args[1], out prefix))
                {
                    IPv6 ipv6 = new IPv6(args[0], prefix);
                    Console.WriteLine("Network address: " + ipv6.NetworkAddress);
                    Console.WriteLine("Last address:    " + ipv6.LastAddress);
                    Console.WriteLine("MaxHostes:       " + ipv6.MaxHostes);
                    Console.WriteLine("AddressType:     " + ipv6.AddressType);
                    Console.WriteLine("UnicastType:     " + ipv6.UnicastType);
                    // The optional third address is checked with the same prefix as the first, so
                    // the two are compared within one segment size.
                    if (args.Length > 2)
                        Console.WriteLine("Same segment:    " + ipv6.IsInSameNetworkSegment(args[2], prefix));
                }
                else
                {
                    // Here args[1] is passed as a mask string, so a bare prefix such as "24" has
                    // to be accepted or refused by the IPv4 constructor itself.
                    IPv4 ipv4 = new IPv4(args[0], args[1]);
                    IPAddress[] range = ipv4.getNetworkRange();
                    Console.WriteLine("Network address:   " + ipv4.NetworkAddress);
                    Console.WriteLine("Broadcast address: " + ipv4.BroadcastAddress);
                    Console.WriteLine("SubnetmaskInt:     " + ipv4.SubnetmaskInt);
                    Console.WriteLine("MaxHostes:         " + ipv4.MaxHostes);
                    if (range.Length > 0)
                    {
                        Console.WriteLine("First host:        " + range[0]);
                        Console.WriteLine("Last host:         " + range[range.Length - 1]);
                    }
                    // The mask of the first address is reused for the third argument.
                    if (args.Length > 2)
                        Console.WriteLine("Same subnet:       " + ipv4.IsInSameSubnet(args[2], args[1]));
                }
            }
            catch (ArgumentException e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }

            return 0;
        }
    }
}
