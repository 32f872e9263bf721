using System;
using System.Net;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

public class ApplicationServicesOnlineConnectivityHelper
{
    [DllImport("wininet.dll")]
    private extern static bool InternetGetConnectedState(out int connectionDescription, int reservedValue);

    /// <summary>
    /// Reverse lookup: returns the host name for the address, or "Error" after printing the
    /// exception message.
    /// </summary>
    public static string DNSHostLookup(string IPAddress)
    {
        try
        {
            return Dns.GetHostEntry(IPAddress).HostName.ToString();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            return "Error";
        }
    }

    public static IPAddress[] DNSIPLookupArray(string HostName)
    {
        try
        {
            return Dns.GetHostEntry(HostName).AddressList;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Returns only the first address the resolver lists. An empty list raises an index error,
    /// which lands in the catch and gives "Error".
    /// </summary>
    public static string DNSIPLookup(string HostName)
    {
        try
        {
            return Dns.GetHostEntry(HostName).AddressList[0].ToString();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            return "Error";
        }
    }

    /// <summary>
    /// When CheckAllValid is true, every site must answer. When it is false, any one site is
    /// enough. An empty array returns CheckAllValid.
    /// </summary>
    public static bool CheckWebsites(string[] websiteArray, bool CheckAllValid)
    {
        // Sites are tried in array order, and the loop stops at the first decisive answer, so
        // later sites are not contacted.
        foreach (string website in websiteArray)
        {
            bool result = CheckWebsiteOnline(website);

            if (CheckAllValid && !result)
            {
                return false;
            }
            else if (!CheckAllValid && result)
            {
                return true;
            }
        }

        return CheckAllValid;
    }

    public static bool CheckWebsiteOnline(string website)
    {
        if (website.StartsWith("http://") == false && website.StartsWith("https://") == false)
        {
            website = website.Insert(0, "http://");
        }

        try
        {
            HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(website);
            HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse();
            response.Close();

            if (response.StatusCode.ToString().Equals("OK"))
            {
                return true;
            }

            return false;
        }
        catch
        {
            return false;
        }
    }

    public static string GetExternalIP()
    {
        string response;
        string URI = "http://dynupdate.no-ip.com/ip.php";
        string error = "127.0.0.1";

        try
        {
            HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(URI);
            using HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
            Stream s = webResponse.GetResponseStream();
            Encoding encode = Encoding.GetEncoding("utf-8");
            // Pipes the stream to a higher level stream reader with the required encoding format.
            using StreamReader readStream = new StreamReader(s, encode);
            // Reads at most 15 characters, which is the length of the longest dotted IPv4 address;
            // anything after that is dropped.
            Char[] read = new Char[15];
            int count = readStream.Read(read, 0, 15);
            response = new string(read, 0, count);
            webResponse.Close();
            readStream.Close();
            return response;
        }
        catch
        {
            return error;
        }
    }

        /// <summary>
        /// Calls WinINet and returns its result; the connection description flags are discarded.
        /// </summary>
        public static bool IsConnected()
        {
            int Desc = 0;
            return InternetGetConnectedState(out Desc, 0);
        }
}
