// Stand-in for an LED network node (a device) on loopback; see ArtNetNodeStandIn.
using System;
using System.Linq;
using System.Net;

namespace NodeStandIn
{
    public static class Program
    {
        private const string USAGE =
            "NodeStandIn [--ip 127.0.0.2] [--universes 0,1] [--devices RGB,RGBW,RGB-old]\n" +
            "  --devices: the DPB devices on port 0 by LED type; -old: firmware without colour management\n" +
            "commands on standard input:\n" +
            "  dmx <ip> <universe> <value> [<value> ...]   send one ArtDmx to <ip>:6454\n" +
            "  quit";

        public static int Main(string[] args)
        {
            IPAddress ip = IPAddress.Parse("127.0.0.2");
            int[] universes = { 0, 1 };
            string[] devices = { "RGB", "RGBW", "RGB-old" };
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--ip": ip = IPAddress.Parse(args[i + 1]); break;
                    case "--universes": universes = args[i + 1].Split(',').Select(int.Parse).ToArray(); break;
                    case "--devices": devices = args[i + 1].Split(','); break;
                    default: Console.WriteLine(USAGE); return 1;
                }
            }
            using (ArtNetNodeStandIn artNet = new ArtNetNodeStandIn(ip, universes))
            using (S3NetNodeStandIn s3Net = new S3NetNodeStandIn(ip, devices, universes))
            {
                Console.WriteLine($"node stand-in on {ip}: Art-Net port {ArtNetNodeStandIn.PORT}, universes {string.Join(",", universes)}");
                Console.WriteLine($"S3Net port {ZensaTra.Network.RenteTia.RenteTia.UDP_PORT}, DPB devices on port {S3NetNodeStandIn.DPB_PORT}: {string.Join(",", devices)}");
                string line;
                while ((line = Console.ReadLine()) != "quit")
                {
                    // Without input (started in the background) it serves until it is ended.
                    if (line == null) System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
                    string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length >= 4 && words[0] == "dmx")
                        artNet.SendDmx(IPAddress.Parse(words[1]), ushort.Parse(words[2]), words.Skip(3).Select(byte.Parse).ToArray());
                    else if (words.Length > 0)
                        Console.WriteLine(USAGE);
                }
            }
            return 0;
        }
    }
}
