/*
 * Holds licence rows, each a starting serial plus a count, loaded from a CSV sheet fetched over
 * HTTP or from a Base64 MessagePack snapshot. Callers check a licence string against every row's
 * numeric range or expand rows into full serial lists. A one-slot semaphore is taken around
 * reading or replacing the shared row list when updating, serializing and checking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using CsvHelper;
using CsvHelper.Configuration.Attributes;
using System.IO;
using System.Globalization;
using MessagePack;
using System.Threading;

namespace SelvaNex
{
    public class GoogleSheetLicence
    {
        List<GoogleSheetLicenceNode> nodes = new List<GoogleSheetLicenceNode>();
        public string resultMsg { get; set; } = "";
        Semaphore semaphore = new Semaphore(1, 1);
        private const string LICENCE_URL =
            "https://docs.google.com/spreadsheets/d/e/YOUR_PUBLISHED_SHEET_ID/pub?gid=0&single=true&output=csv";
        /// <summary>
        /// Applies the snapshot first and then tries the download, so a successful fetch replaces
        /// it, while a failed one leaves the snapshot rows in place and records why in resultMsg.
        /// </summary>
        public async System.Threading.Tasks.Task updateLicenceViaGoogleSheet(string msgpackB64 = null)
        {
            if (msgpackB64 != null)
            {
                byte[] raw = Convert.FromBase64String(msgpackB64);
                nodes = MessagePack.MessagePackSerializer.Deserialize<List<GoogleSheetLicenceNode>>(raw);
            }
            try
            {
                string url = LICENCE_URL;
                using (var client = new HttpClient())
                {
                    // The lock is held for the whole request, so checks made during a download
                    // wait up to five seconds.
                    semaphore.WaitOne(5000);
                    HttpResponseMessage response = await client.GetAsync(url);
                    if (response.IsSuccessStatusCode)
                    {
                        var csvReader = new StreamReader(
                            await response.Content.ReadAsStreamAsync()
                        );
                        var csv = new CsvReader(csvReader, CultureInfo.InvariantCulture);
                        var records = csv.GetRecords<GoogleSheetLicenceNode>();
                        // CSV headers are matched to the Name attributes on the row properties.
                        nodes = records.ToList();
                    }
                    else
                    {
                        this.resultMsg = "Failed to retrieve CSV data.";
                    }

                    semaphore.Release();
                }
            }
            catch (Exception ex)
            {
                this.resultMsg = ex.Message;
                semaphore.Release();
            }
        }

        /// <summary>
        /// Returns the current rows as Base64 MessagePack, the same form
        /// updateLicenceViaGoogleSheet accepts back.
        /// </summary>
        public string getMessagePack()
        {
            byte[] raw = null;
            try
            {
                semaphore.WaitOne(5000);
                raw = MessagePack.MessagePackSerializer.Serialize(nodes);
                semaphore.Release();
            }
            catch (Exception ex)
            {
                this.resultMsg += ex.Message;
            }
            var base64js = Convert.ToBase64String(raw);
            return base64js;
        }

        /// <summary>
        /// Returns true as soon as any row's range contains the licence number.
        /// </summary>
        public bool isOk(string licence)
        {
            semaphore.WaitOne(5000);
            foreach (GoogleSheetLicenceNode node in nodes)
            {
                if (node.isOk(licence))
                {
                    semaphore.Release();
                    return true;
                }
            }
            semaphore.Release();
            return false;
        }

        public List<string> getLicenceList()
        {
            var csv = new List<string>();
            foreach (GoogleSheetLicenceNode node in nodes)
            {
                csv.AddRange(node.getLicenceList());
            }

            return csv;
        }

        [MessagePackObject(false)]
        public class GoogleSheetLicenceNode
        {
            /// <summary>
            /// CSV uses the Name header and MessagePack stores the string Key, so both formats map
            /// to the same two properties.
            /// </summary>
            [Name("S/N")]
            [Key("SN")]
            public string originSerial { get; set; }
            [Name("台数")]
            [Key("CNT")]
            public int count { get; set; }

            public bool isOk(string licence)
            {
                int myNumber = getLicenceNumber(originSerial);
                int taNumber = getLicenceNumber(licence);
                // The range includes both ends: start 120 with count 3 accepts 120 through 123.
                if (myNumber <= taNumber && taNumber <= myNumber + count)
                {
                    return true;
                }
                return false;
            }

            public List<string> getLicenceList()
            {
                var list = new List<string>();
                int firstNumber = getLicenceNumber(originSerial);
                string firstNumberString = firstNumber.ToString();
                // For serial "ABM00120", the number is 120, and removing "120" leaves the head
                // "ABM00".
                string head = originSerial.Replace(firstNumberString, "");
                for (int i = 0; i < count; i++)
                {
                    // Pads to the digit count of the start number, so the head "ABM00" with 120
                    // and count 3 gives ABM00120, ABM00121 and ABM00122.
                    var fullString = head + string.Format("{0:D" + firstNumberString.Length.ToString() + "}", firstNumber + i);

                    list.Add(fullString);
                }

                return list;
            }

            private int getLicenceNumber(string licence)
            {
                try
                {
                    // Reads the digits after the first 'M', so "ABM00120" yields 120.
                    return Convert.ToInt32(licence.Split('M')[1]);
                }
                catch
                {
                    try
                    {
                        // Falls back to the last five characters when there is no 'M' or the text
                        // after it is not a number.
                        return Convert.ToInt32(licence.Substring(licence.Length - 5, 5));
                    }
                    catch (Exception)
                    {
                        // -1 marks a string with no readable number.
                        return -1;
                    }
                }
            }
        }
    }
}
