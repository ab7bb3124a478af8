/*
 * Queues outgoing NMEA-style commands and sends incoming receiver text on to the registered
 * GpsCommand objects. setGpsCommand registers a command and queues its text; fetchGpsSendMessage
 * then pops that text in FIFO order and frames it as "$body*CS\r\n". appendGpsRawMessage buffers
 * partial input across calls and splits it on CRLF. It checks each line's XOR checksum, then gives
 * valid lines to every registered command and reports a mismatch to all of them.
 */
namespace jp.mivalia.qualator.gpsutils;

using System;
using IKVM.Runtime;

public class GpsMessageManager : java.lang.Object
{
    public GpsMessageManager()
    {
        m_GpsCommandArray = null;
        m_GpsSendMessageArray = null;
        m_CurrentId = 0;
        m_restmsg = "";
        m_GpsCommandArray = new java.util.ArrayList();
        m_GpsSendMessageArray = new java.util.ArrayList();
        pattern = java.util.regex.Pattern.compile("\\*[0-9A-F]{2}");
    }

    /// <summary>
    /// XOR of every character code, written as at least two uppercase hex digits. For example, "AB"
    /// gives 0x41 ^ 0x42 = 0x03, which is "03".
    /// </summary>
    public static string GetCheckSum(string msg)
    {
        int n = 0;
        for (int i = 0; i < java.lang.String.instancehelper_length(msg); i++)
        {
            int c = java.lang.String.instancehelper_charAt(msg, i);
            n = (n ^ c) & 0xffff;
        }
        return java.lang.String.format("%02X", new object[] { (java.lang.Integer.valueOf(n)) });
    }

    public virtual string getCheckSum(string msg)
    {
        return GetCheckSum(msg);
    }

    public virtual void setGpsCommand(GpsCommand cmd)
    {
        if (m_GpsCommandArray == null)
        {
            return;
        }
        // Ids start at 1 and rise with each registration.
        m_CurrentId++;
        cmd.setId(m_CurrentId);
        m_GpsCommandArray.add(cmd);
        var command = cmd.getCommand();
        if (command == null)
        {
            return;
        }
        if (java.lang.String.instancehelper_length(command) == 0)
        {
            return;
        }
        // Only non-empty command text is queued. The command stays registered either way.
        m_GpsSendMessageArray.add(command);
    }

    public virtual int getMessageSize()
    {
        if (m_GpsSendMessageArray == null)
        {
            return 0;
        }
        else
        {
            return m_GpsSendMessageArray.size();
        }
    }

    public virtual string fetchGpsSendMessage()
    {
        if (m_GpsSendMessageArray == null)
        {
            return "";
        }
        if (m_GpsSendMessageArray.size() == 0)
        {
            return "";
        }
        string res = (string)m_GpsSendMessageArray.get(0);
        m_GpsSendMessageArray.remove(0);
        // The checksum covers the body only, without the '$' and '*' delimiters.
        return "$" + res + "*" + getCheckSum(res) + "\r\n";
    }

    public virtual void removeGpsCommand(GpsCommand cmd)
    {
        if (m_GpsCommandArray == null)
        {
            return;
        }
        for (int i = 0; i < m_GpsCommandArray.size(); i++)
        {
            GpsCommand tmp = (GpsCommand)m_GpsCommandArray.get(i);
            // Only the first matching command is removed.
            if (tmp.isSame(cmd).booleanValue())
            {
                m_GpsCommandArray.remove(i);
                break;
            }
        }
    }

    public virtual void appendGpsRawMessage(string msg)
    {
        string addMsg;
        // Text left over from the previous call is put in front, so a line split across chunks is
        // rejoined.
        if (java.lang.String.instancehelper_length(m_restmsg) > 0)
        {
            addMsg = m_restmsg + msg;
        }
        else
        {
            addMsg = msg;
        }
        m_restmsg = "";
        // Java's split drops trailing empty strings. Input ending in CRLF therefore leaves no
        // empty tail to store in m_restmsg.
        string[] msgArray = java.lang.String.instancehelper_split(addMsg, "\r\n");
        var n = msgArray.Length;
        for (int i = 0; i < n; i++)
        {
            java.util.regex.Pattern pat = pattern;
            java.lang.CharSequence obj = java.lang.CharSequence.Cast(msgArray[i]);
            java.util.regex.Matcher matcher = pat.matcher(obj);
            // A line without a *XX marker is kept as incomplete only when it is the last one; an
            // earlier one is a whole line and is dropped.
            if (matcher.find())
            {
                int checkSum = 0;
                for (var j = 0; j < java.lang.String.instancehelper_length(msgArray[i]); j++)
                {
                    int c = java.lang.String.instancehelper_charAt(msgArray[i], j);
                    // A '$' anywhere before the '*' is skipped, not only a leading one.
                    if (c == "$"[0])
                    {
                        continue;
                    }
                    if (c == "*"[0])
                    {
                        break;
                    }
                    checkSum = (checkSum ^ c) & 0xffff;
                }
                string cksumStr;
                // The received checksum is read from the last two characters of the line.
                cksumStr = "" + java.lang.String.instancehelper_charAt(msgArray[i], java.lang.String.instancehelper_length(msgArray[i]) - 2) + java.lang.String.instancehelper_charAt(msgArray[i], java.lang.String.instancehelper_length(msgArray[i]) - 1);
                cksumStr = java.lang.String.instancehelper_replaceAll(cksumStr, "^0", "");
                try
                {
                    var recvCheckSum = java.lang.Integer.parseInt(cksumStr, 16) & 0xffff;
                    if (checkSum != recvCheckSum)
                    {
                        for (var j = 0; j < m_GpsCommandArray.size(); j++)
                        {
                            var cmd = (GpsCommand)m_GpsCommandArray.get(j);
                            cmd.palityErrorOccored();
                        }
                        // When the checksum does not match, the line is not given to any command.
                        continue;
                    }
                }
                catch (java.lang.Exception)
                {
                    // When the last two characters do not parse as hex, the line is dropped
                    // silently.
                    continue;
                }
                for (var k = 0; k < m_GpsCommandArray.size(); k++)
                {
                    var cmd = (GpsCommand)m_GpsCommandArray.get(k);
                    cmd.Receive(msgArray[i]);
                }
            }
            else if (i == n - 1)
            {
                m_restmsg = msgArray[i];
            }
        }
    }

    internal java.util.ArrayList m_GpsCommandArray;
    internal java.util.ArrayList m_GpsSendMessageArray;
    internal int m_CurrentId;
    /// <summary>
    /// Holds an unfinished final line until the next appendGpsRawMessage call.
    /// </summary>
    private string m_restmsg;
    /// <summary>
    /// Matches '*' followed by two uppercase hex digits anywhere in a line. It is compiled once in
    /// the constructor.
    /// </summary>
    internal java.util.regex.Pattern pattern;
}
