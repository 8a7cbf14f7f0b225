// Replacement for the outside web3 API (wallet ERC-20 balances, wallet NFTs, NFT images), the BSC JSON-RPC node and the quest service (servers that can't be had here): a small HTTP server on 127.0.0.1 answering from ledger.json.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns.Web3
{
    public class QuestSubmission { public string QuestId, WalletType, Wallet; public bool IsDaily; public DateTime Time; }

    public sealed class Web3Server
    {
        public static readonly string[] Hosts = { "deep-index.moralis.io", "bsc-dataseed.binance.org", "quests.example", "nft.example" };
        static readonly Regex Address = new Regex("^0x[0-9a-fA-F]{40}$");
        static readonly Regex WalletPath = new Regex(@"^/api/v2(?:\.\d+)?/([^/]+)/(erc20|nft)/?$");
        static readonly object Gate = new object();
        static Web3Server running;
        static byte[] png;

        readonly HttpListener listener;
        readonly JObject ledger;
        readonly List<QuestSubmission> submissions = new List<QuestSubmission>();

        public int Port { get; }
        /// <summary>Value for WEB_HOST_MAP: each outside host mapped to this server.</summary>
        public string HostMap => string.Join(",", Hosts.Select(h => $"{h}=127.0.0.1:{Port}"));
        public IReadOnlyList<QuestSubmission> Submissions { get { lock (submissions) return submissions.ToList(); } }

        Web3Server(HttpListener listener, int port)
        {
            this.listener = listener; Port = port;
            var asm = typeof(Web3Server).Assembly;
            using (var reader = new StreamReader(asm.GetManifestResourceStream(asm.GetManifestResourceNames().First(n => n.EndsWith("Web3Server.ledger.json")))))
                ledger = JObject.Parse(reader.ReadToEnd());
        }

        /// <summary>Starts the server on a free port (once per process; later calls return the running one).</summary>
        public static Web3Server Start()
        {
            lock (Gate)
            {
                if (running != null) return running;
                var rnd = new Random();
                for (int attempt = 0; ; attempt++)
                {
                    int port = rnd.Next(20000, 60000);
                    var l = new HttpListener();
                    l.Prefixes.Add($"http://127.0.0.1:{port}/");
                    try { l.Start(); }
                    catch (Exception) when (attempt < 50) { l.Close(); continue; }
                    running = new Web3Server(l, port);
                    Task.Run(running.Loop);
                    return running;
                }
            }
        }

        /// <summary>Starts the server and maps its hosts in the environment variable WEB_HOST_MAP (kept entries for other hosts).</summary>
        public static Web3Server StartAndMapHosts()
        {
            var server = Start();
            var kept = (Environment.GetEnvironmentVariable("WEB_HOST_MAP") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Where(e => !Hosts.Contains(e.Split('=')[0].Trim(), StringComparer.OrdinalIgnoreCase));
            Environment.SetEnvironmentVariable("WEB_HOST_MAP", string.Join(",", kept.Append(server.HostMap)));
            return server;
        }

        public void Stop()
        {
            lock (Gate) { if (running == this) running = null; }
            try { listener.Close(); } catch (ObjectDisposedException) { }
        }

        async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); } catch (Exception) { return; }
                _ = Task.Run(() => Handle(ctx));
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            int status = 200; object body;
            try
            {
                string path = req.Url.AbsolutePath;
                Match m = WalletPath.Match(path);
                // The chain query parameter and the Host header are not read, so every wallet
                // request answers from the same ledger whichever chain or host it names; the real
                // API answers per chain.
                if (req.HttpMethod == "GET" && m.Success)
                {
                    string wallet = m.Groups[1].Value.ToLowerInvariant();
                    if (!Address.IsMatch(wallet)) { status = 400; body = new { message = "Invalid address provided" }; }
                    else body = m.Groups[2].Value == "erc20" ? Erc20(wallet) : Nfts(wallet);
                }
                else if (req.HttpMethod == "GET" && path.StartsWith("/img/") && path.EndsWith(".png"))
                {
                    byte[] bytes = png ??= Png(8, 8);
                    ctx.Response.ContentType = "image/png";
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                    return;
                }
                else if (req.HttpMethod == "POST" && path == "/api/quests/submit") (status, body) = Submit(ReadJson(req));
                else if (req.HttpMethod == "GET" && path == "/api/quests/submissions")
                {
                    string wallet = req.QueryString["wallet"];
                    lock (submissions) body = submissions.Where(s => wallet == null || string.Equals(s.Wallet, wallet, StringComparison.OrdinalIgnoreCase))
                        .Select(s => new { questId = s.QuestId, isDaily = s.IsDaily, walletType = s.WalletType, wallet = s.Wallet, time = s.Time }).ToList();
                }
                else if (req.HttpMethod == "POST" && (path == "/" || path == "")) (status, body) = Rpc(ReadJson(req));
                else { status = 404; body = new { message = "Not found" }; }
            }
            catch (JsonException) { status = 400; body = new { message = "Malformed JSON" }; }
            catch (Exception e) { status = 500; body = new { message = e.Message }; }
            byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json";
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.Close();
        }

        static JToken ReadJson(HttpListenerRequest req)
        {
            using (var reader = new StreamReader(req.InputStream, Encoding.UTF8)) return JToken.Parse(reader.ReadToEnd());
        }

        JObject Wallet(string wallet) => ledger["wallets"][wallet.ToLowerInvariant()] as JObject;

        // Balance of a token (by contract address) for a wallet, in the smallest unit; zero when unknown.
        BigInteger Balance(string wallet, string contract)
        {
            var token = ledger["tokens"].FirstOrDefault(t => string.Equals((string)t["token_address"], contract, StringComparison.OrdinalIgnoreCase));
            var value = token == null ? null : Wallet(wallet)?["balances"]?[(string)token["symbol"]];
            return value == null ? BigInteger.Zero : BigInteger.Parse((string)value);
        }

        // The shape of GET {wallet}/erc20: a top-level array of token balances.
        List<object> Erc20(string wallet)
        {
            var list = new List<object>();
            var balances = Wallet(wallet)?["balances"] as JObject;
            if (balances == null) return list;
            foreach (var t in ledger["tokens"].Where(t => balances[(string)t["symbol"]] != null))
            {
                int decimals = (int)t["decimals"];
                string raw = BigInteger.Parse((string)balances[(string)t["symbol"]]).ToString().PadLeft(decimals + 1, '0');
                string formatted = (raw.Substring(0, raw.Length - decimals) + "." + raw.Substring(raw.Length - decimals)).TrimEnd('0').TrimEnd('.');
                list.Add(new
                {
                    token_address = (string)t["token_address"], symbol = (string)t["symbol"], name = (string)t["name"], decimals,
                    balance = (string)balances[(string)t["symbol"]], balance_formatted = formatted, possible_spam = false, verified_contract = true,
                });
            }
            return list;
        }

        // The shape of GET {wallet}/nft: MoralisNFTResponse, metadata and normalized_metadata as JSON strings.
        object Nfts(string wallet)
        {
            var c = ledger["nft_collection"];
            var result = (Wallet(wallet)?["nfts"] ?? new JArray()).Select(n => new
            {
                token_address = (string)c["token_address"], token_id = (string)n["token_id"], owner_of = wallet,
                token_hash = Convert.ToHexString(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes((string)c["token_address"] + n["token_id"]))).ToLowerInvariant(),
                amount = "1", contract_type = "ERC721", name = (string)c["name"], symbol = (string)c["symbol"], token_uri = (string)null,
                metadata = n["metadata"].ToString(Formatting.None), normalized_metadata = n["metadata"].ToString(Formatting.None), minter_address = (string)null,
            }).ToList();
            // All of the wallet's NFTs come back in this single page with a null cursor, and query
            // parameters such as chain, limit or cursor are not read; the real API splits results
            // into pages reached through the cursor.
            return new { status = "SYNCED", page = 1, page_size = 100, cursor = (string)null, result };
        }

        (int, object) Submit(JToken json)
        {
            var o = json as JObject;
            if (o == null || o["questId"]?.Type != JTokenType.String || (string)o["questId"] == "" || o["isDaily"]?.Type != JTokenType.Boolean
                || o["wallet"]?.Type != JTokenType.String || (o["walletType"] != null && o["walletType"].Type != JTokenType.String))
                return (400, new { success = false, message = "Expected {questId, isDaily, walletType, wallet}" });
            var s = new QuestSubmission { QuestId = (string)o["questId"], IsDaily = (bool)o["isDaily"], WalletType = (string)o["walletType"], Wallet = (string)o["wallet"], Time = DateTime.UtcNow };
            lock (submissions) submissions.Add(s);
            return (200, new { success = true, questId = s.QuestId, wallet = s.Wallet });
        }

        // JSON-RPC 2.0: eth_call to balanceOf(address) of a token contract.
        (int, object) Rpc(JToken json)
        {
            var o = json as JObject;
            var id = o?["id"];
            object Error(int code, string message) => new { jsonrpc = "2.0", id, error = new { code, message } };
            if (o == null || o["method"]?.Type != JTokenType.String) return (400, Error(-32600, "Invalid request"));
            // Only eth_call is answered, and every other method, eth_chainId and eth_blockNumber
            // included, gets -32601; a JSON-RPC node for the chain answers the standard eth_
            // methods.
            if ((string)o["method"] != "eth_call") return (200, Error(-32601, "Method not found"));
            var call = o["params"]?.FirstOrDefault() as JObject;
            string to = (string)call?["to"], data = (string)(call?["data"] ?? call?["input"]);
            // Only a balanceOf call is accepted, and the block argument in params is ignored; a
            // real node runs any call data against the contract state of the named block.
            if (to == null || !Address.IsMatch(to) || data == null || !Regex.IsMatch(data, "^0x70a08231[0-9a-fA-F]{64}$"))
                return (400, Error(-32602, "Invalid params: expected balanceOf(address) call"));
            // An unknown contract or wallet gives a zero balance word here; a real node calling an
            // address with no code returns empty data, 0x.
            var balance = Balance("0x" + data.Substring(data.Length - 40).ToLowerInvariant(), to);
            return (200, new { jsonrpc = "2.0", id, result = "0x" + balance.ToString("x64")[^64..] });
        }

        // A blank (white) placeholder PNG, encoded here.
        static byte[] Png(int w, int h)
        {
            var raw = new byte[h * (w * 4 + 1)];
            for (int i = 0; i < raw.Length; i++) raw[i] = i % (w * 4 + 1) == 0 ? (byte)0 : (byte)255;
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
            var ihdr = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(ihdr, w); BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), h);
            ihdr[8] = 8; ihdr[9] = 6;
            var ms = new MemoryStream();
            ms.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(ms, "IHDR", ihdr); Chunk(ms, "IDAT", z.ToArray()); Chunk(ms, "IEND", new byte[0]);
            return ms.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var td = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            uint crc = 0xFFFFFFFF;
            foreach (byte b in td) { crc ^= b; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1; }
            var n = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(n, data.Length); s.Write(n);
            s.Write(td);
            BinaryPrimitives.WriteUInt32BigEndian(n, ~crc); s.Write(n);
        }
    }
}
