/*
 * Simulates a PVP leaderboard stored on the device. The singleton loads RankData from PlayerPrefs
 * on first access, as Base64 of BZip2-compressed UTF-8 JSON. It builds a fresh random board when
 * nothing is stored, the data can't be read, or the weekly refresh time has passed. Win and Loss
 * move the player's rank by a random amount that grows with the rank, keep the top-list entries in
 * step, save, and raise onRankUp or onRankDown. CacWinRateVal returns a random 1 or -1 biased by
 * rank.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using System.IO;


[Serializable]
public class RankInfo
{
    public string name;
    public int icon;
    /// <summary>
    /// An index into DataModel.allUsers, or -1 for the player's own entry.
    /// </summary>
    public int nameIdx;
}
[Serializable]
public class RankData
{
    public List<RankInfo> RankList;
    /// <summary>
    /// The player's 1-based position.
    /// </summary>
    public int rank;
    /// <summary>
    /// The two times use different encodings: lastPvpTime holds DateTime.ToBinary and is read with
    /// FromBinary, while nextRefushTime holds raw Ticks and is compared with DateTime.Now.Ticks.
    /// </summary>
    public long lastPvpTime;
    public long nextRefushTime;

    public string SerializeToString()
    {
        byte[] bytes = Serialize();
        return Convert.ToBase64String(bytes);
    }

    //序列化函数  
    public byte[] Serialize()
    {
        //创建一个内存流对象  
        MemoryStream ms = new MemoryStream();

        //序列化对象  
        byte[] jsonBytes = Encoding.UTF8.GetBytes(JsonUtility.ToJson(this));
        ms.Write(jsonBytes, 0, jsonBytes.Length);

        byte[] orgBytes = ms.ToArray();

        // The result is compressed JSON, which SerializeToString then turns into Base64.
        byte[] bytes = CompressByteToByte(orgBytes);

        //关闭流  
        ms.Close();

        return bytes;
    }

    public static RankData Deserialize(string stringData)
    {
        byte[] bytes = Convert.FromBase64String(stringData);
        return RankData.Deserialize(bytes);
    }


    //反序列化函数  
    public static RankData Deserialize(byte[] data)
    {

        //创建内存流对象  
        MemoryStream ms = null;
        try
        {
            // A decompression failure returns null. A JSON parse error is not caught here, so Init
            // wraps the whole call.
            ms = DecompressByteToMS(data);
        }
        catch (Exception)
        {
            return null;
        }
        RankData orgCachaData = JsonUtility.FromJson<RankData>(Encoding.UTF8.GetString(ms.ToArray())); //反序列化成一个类对象  

        ms.Close();
        return orgCachaData;
    }


    /// <summary>  
    /// 压缩byte[]数组-解压  
    /// </summary>  
    /// <param name="bytesr">要解压的byte[]数组</param>  
    /// <returns>解压后的内存流</returns>  
    private static MemoryStream DecompressByteToMS(byte[] bytesr)
    {
        MemoryStream msStream = new MemoryStream(bytesr); //待解压的二进制内存流  

        Stream bzip2Stream = new ICSharpCode.SharpZipLib.BZip2.BZip2InputStream(msStream);
        byte[] bytes = new byte[bzip2Stream.Length];//解压后需要顺序读取的字节数，通常比压缩前的字节数大  
        int readLenght = 0;
        MemoryStream outByteStream = new MemoryStream();//用于存储已读取的解压后的二进制流  
        // Reads until the stream reports no more bytes, since one read may return only part of the
        // data.
        while ((readLenght = bzip2Stream.Read(bytes, 0, bytes.Length)) != 0)
        {
            outByteStream.Write(bytes, 0, readLenght);
        }
        // Rewinds so the caller reads the output from its start.
        outByteStream.Seek(0, SeekOrigin.Begin);//解压后需要将内存流已读取进度置0，接下来再次使用  
        bzip2Stream.Close();
        msStream.Close();
        return outByteStream;
    }


    /// <summary>  
    /// 压缩byte[]数组-压缩  
    /// </summary>  
    /// <param name="inputBytes">byte[]数组</param>  
    /// <returns>压缩后的byte[]数组</returns>  
    private static byte[] CompressByteToByte(byte[] inputBytes)
    {
        MemoryStream outStream = new MemoryStream();

        Stream bzip2Stream = new ICSharpCode.SharpZipLib.BZip2.BZip2OutputStream(outStream);
        try
        {
            bzip2Stream.Write(inputBytes, 0, inputBytes.Length);
        }
        finally
        {
            // Closing the BZip2 stream flushes its last block before the bytes are read.
            // MemoryStream.ToArray still works after Close.
            bzip2Stream.Close();
            outStream.Close();
        }
        return outStream.ToArray();
    }


    /// <summary>  
    /// 压缩byte[]数组-解压  
    /// </summary>  
    /// <param name="inputBytes">要解压的byte[]数组</param>  
    /// <returns>解压后的byte[]数组</returns>  
    private static byte[] DecompressByteToByte(byte[] inputBytes)
    {
        MemoryStream outByteStream = DecompressByteToMS(inputBytes);

        byte[] outBytes = outByteStream.ToArray();

        outByteStream.Close();

        return outBytes;
    }
}

public class PvpRankServer
{
    public static int RankMAxNum = 50;

    public delegate void RankEvent(int rank, int offset);
    public RankEvent onRankUp;
    public RankEvent onRankDown;

    public RankData rankData;
    private static PvpRankServer _instance;
    public static PvpRankServer Instance
    {
        get
        {
            // The instance is created, and Init run, on first access only.
            if (_instance == null)
            {
                _instance = new PvpRankServer();
                _instance.Init();
            }
            return _instance;
        }
    }

    void Init()
    {
        var dataStr = PlayerPrefs.GetString("rankData", string.Empty);
        if (dataStr == string.Empty)
        {
            RandomFirstRank();
        }
        else
        {
            try
            {
                rankData = RankData.Deserialize(dataStr);
            }
            catch
            {
                rankData = null;
            }
            // Saved boards expire seven days after they were created, and a new random board
            // replaces them.
            if (rankData == null || rankData.nextRefushTime <= DateTime.Now.Ticks)
            {
                RandomFirstRank();
            }
            else
            {
                if(rankData.rank < 1)
                {
                    // Random.Range with ints excludes the upper bound, so the rank becomes 300 to
                    // 499.
                    rankData.rank = UnityEngine.Random.Range(300, 500);
                }
                // Counts whole days since the last recorded play.
                var offDay = (int)(DateTime.Now - DateTime.FromBinary(rankData.lastPvpTime)).TotalDays;
                if(offDay >= 1 && rankData.rank <=  1000)
                {
                    int valOneDay = 10;
                    if(rankData.rank > 100)
                    {
                        // For example, at rank 400 each idle day adds 0 to 39 places. Three days
                        // therefore push the player down by up to 117 places through OnRankDown.
                        valOneDay = rankData.rank / 10;
                    }
                    int addRank = 0;
                    for(var i = 0; i < offDay; i++)
                    {
                        addRank = addRank + UnityEngine.Random.Range(0, valOneDay);
                    }
                    OnRankDown(addRank);
                }
                // Stamping the time now means the same idle days are not charged again on the next
                // load.
                rankData.lastPvpTime = DateTime.Now.ToBinary();
                Save();
            }
        }
    }


    void RandomFirstRank()
    {
        rankData = new RankData();
        rankData.RankList = new List<RankInfo>();
        // Indices still available to draw. Removing each pick keeps the RankMAxNum entries
        // distinct, which requires allUsers to hold at least RankMAxNum users.
        var nList = new List<int>();

        for (int i = 0; i < DataModel.Instance.allUsers.Count; i++)
        {
            nList.Add(i);
        }

        int nNow = 0;
        int rand = 0;
        for (int i = 0; i < RankMAxNum; i++)
        {
            rand = UnityEngine.Random.Range(0, nList.Count);
            nNow = nList[rand];
            nList.RemoveAt(rand);
            var inf = new RankInfo();
            inf.nameIdx = nNow;
            inf.name = DataModel.Instance.allUsers[nNow].name;
            // Stored one lower, since it is used directly as an iconList index.
            inf.icon = DataModel.Instance.allUsers[nNow].icon - 1;
            rankData.RankList.Add(inf);
        }

        rankData.lastPvpTime = DateTime.Now.ToBinary();
        // The starting rank is 200 to 899, and it always falls outside the 50-entry list.
        rankData.rank = UnityEngine.Random.Range(200, 900);
        var nextDay = DateTime.Now.AddDays(7);
        rankData.nextRefushTime = nextDay.Ticks;

        Save();
    }

    void Save()
    {
        var dataStr = rankData.SerializeToString();
        PlayerPrefs.SetString("rankData", dataStr);
    }

    public void Win()
    {
        int val = 5;
        // The ceiling is 5 up to rank 100, then rank/20. At rank 300 it is 15, so the move is 0 to
        // 14, and a 0 leaves the rank and events untouched.
        if (rankData.rank > 100)
            val = rankData.rank / 20;
        OnRankUp(UnityEngine.Random.Range(0, val));
        DataModel.Instance.pvpPlayedTimes++;
    }

    public void Loss()
    {
        int val = 5;
        if (rankData.rank > 100)
            val = rankData.rank / 20;
        OnRankDown(UnityEngine.Random.Range(0, val));
        DataModel.Instance.pvpPlayedTimes++;
    }

    void OnRankDown(int offset)
    {
        if (offset == 0)
            return;
        // While the player is in the list, their entry moves with them. For example, rank 48 with
        // offset 5 removes the entry and, at 53, does not reinsert it.
        if (rankData.rank <= RankMAxNum)
        {
            var rankInfo = rankData.RankList[rankData.rank - 1];
            rankData.RankList.RemoveAt(rankData.rank - 1);
            rankData.rank += offset;
            if (rankData.rank <= RankMAxNum)
                rankData.RankList.Insert(rankData.rank - 1, rankInfo);
        }
        else
        {
            rankData.rank += offset;
        }
        Save();
        if (onRankDown != null)
        {
            onRankDown(rankData.rank, offset);
        }
    }

    void OnRankUp(int offset)
    {
        if (offset == 0)
            return;
        // First place cannot rise further, so the rank stays at 1.
        if (rankData.rank <= 1)
            return;
        if (rankData.rank <= RankMAxNum)
        {
            var rankInfo = rankData.RankList[rankData.rank - 1];
            rankData.RankList.RemoveAt(rankData.rank - 1);
            rankData.rank -= offset;
            if (rankData.rank < 1)
                rankData.rank = 1;
            rankData.RankList.Insert(rankData.rank - 1, rankInfo);
        }
        else
        {
            rankData.rank -= offset;
            if (rankData.rank < 1)
                rankData.rank = 1;
            // On reaching the top RankMAxNum from below, a new entry is created from the current
            // player name and icon. For example, rank 60 rising by 14 inserts it at index 45.
            if (rankData.rank <= RankMAxNum)
            {
                var rankInfo = new RankInfo();
                rankInfo.nameIdx = -1;
                rankInfo.name = DataModel.Instance.playerName;
                rankInfo.icon = DataModel.Instance.playerIcon;
                rankData.RankList.Insert(rankData.rank - 1, rankInfo);
            }
        }
        Save();
        if (onRankUp != null)
        {
            onRankUp(rankData.rank, offset);
        }
    }

    public int CacWinRateVal()
    {
        // The first five games always return 1.
        if (DataModel.Instance.pvpPlayedTimes < 5)
            return 1;

        // Each band returns 1 with the stated chance out of 100, else -1: above 500 it is 90, then
        // 80, 70, 60, 50, and 40 at rank 100 or better.
        if(rankData.rank > 500)
        {
            if (UnityEngine.Random.Range(0,100) < 90)
                return 1;
            return -1;
        }
        if (rankData.rank > 400)
        {
            if (UnityEngine.Random.Range(0, 100) < 80)
                return 1;
            return -1;
        }
        if (rankData.rank > 300)
        {
            if (UnityEngine.Random.Range(0, 100) < 70)
                return 1;
            return -1;
        }
        if (rankData.rank > 200)
        {
            if (UnityEngine.Random.Range(0, 100) < 60)
                return 1;
            return -1;
        }
        if (rankData.rank > 100)
        {
            if (UnityEngine.Random.Range(0, 100) < 50)
                return 1;
            return -1;
        }
        if (UnityEngine.Random.Range(0, 100) < 40)
            return 1;
        return -1;
    }
}
