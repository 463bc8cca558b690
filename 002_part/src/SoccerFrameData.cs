/*
 * Records the positions of a player's hands, feet and head at one moment of an animation state,
 * keeps those records in a static in-memory list, and writes or reads that list as one binary file
 * under the streaming assets folder. SoccerFrame splits each Vector3 into three floats so the
 * whole object can go through BinaryFormatter. SoccerFrameData owns the shared list that save,
 * load and log all work on. On load, a custom binder limits what the formatter may rebuild to
 * SoccerFrame, its array and its list, and maps the name "Assembly-CSharp" to the running
 * assembly's name.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

/// <summary>
/// BinaryFormatter refuses to serialize any type without this attribute.
/// </summary>
[System.Serializable]
public class SoccerFrame
{
    public string animName;
    public float time;

    public float leftHandX;
    public float leftHandY;
    public float leftHandZ;

    public float rightHandX;
    public float rightHandY;
    public float rightHandZ;

    public float leftFootX;
    public float leftFootY;
    public float leftFootZ;

    public float rightFootX;
    public float rightFootY;
    public float rightFootZ;

    public float headX;
    public float headY;
    public float headZ;

    /// <summary>
    /// The capturing constructor leaves this at its default of false.
    /// </summary>
    public bool inAir;

    public SoccerFrame()
    {

    }


    public SoccerFrame(string animName, SoccerPlayer p)
    {
        this.animName = animName;
        // Copies the player's m_stateTimer as it reads at the moment of capture.
        this.time = p.m_stateTimer;

        Vector3 p_lefthand = p.getBone(HumanBodyBones.LeftHand).position;
        this.leftHandX = p_lefthand.x;
        this.leftHandY = p_lefthand.y;
        this.leftHandZ = p_lefthand.z;

        Vector3 p_righthand = p.getBone(HumanBodyBones.RightHand).position;
        this.rightHandX = p_righthand.x;
        this.rightHandY = p_righthand.y;
        this.rightHandZ = p_righthand.z;

        Vector3 p_leftfoot = p.getBone(HumanBodyBones.LeftFoot).position;
        this.leftFootX = p_leftfoot.x;
        this.leftFootY = p_leftfoot.y;
        this.leftFootZ = p_leftfoot.z;

        Vector3 p_rightfoot = p.getBone(HumanBodyBones.RightFoot).position;
        this.rightFootX = p_rightfoot.x;
        this.rightFootY = p_rightfoot.y;
        this.rightFootZ = p_rightfoot.z;

        Vector3 p_head = p.getBone(HumanBodyBones.Head).position;
        this.headX = p_head.x;
        this.headY = p_head.y;
        this.headZ = p_head.z;
    }

    public override string ToString()
    {
        return "anim:" + this.animName + " time:" + this.time.ToString() + " LH:" + new Vector3(this.leftHandX, this.leftHandY, this.leftHandZ).ToString() + " RH:" + new Vector3(this.rightHandX, this.rightHandY, this.rightHandZ).ToString() + " LF:" + new Vector3(this.leftFootX, this.leftFootY, this.leftFootZ).ToString() + " RF:" + new Vector3(this.rightFootX, this.rightFootY, this.rightFootZ).ToString() + " H:" + new Vector3(this.headX, this.headY, this.headZ).ToString();
    }
}

public class SoccerFrameData
{
    /// <summary>
    /// save, load and log all share this list, and load replaces it wholesale rather than appending
    /// to it.
    /// </summary>
    public static List<SoccerFrame> frames = new List<SoccerFrame>();

    static string savePath
    {
        get
        {
            return Application.streamingAssetsPath + "/frame.dat";
        }
    }

    public static void save()
    {
        if (!Directory.Exists(Application.streamingAssetsPath))
            Directory.CreateDirectory(Application.streamingAssetsPath);

        if (File.Exists(savePath))
            File.Delete(savePath);

        BinaryFormatter bf = new BinaryFormatter();
        
        FileStream file = File.Open(savePath, FileMode.Create);
        bf.Serialize(file, frames);
        file.Close();

        Debug.Log(string.Format("SoccerFrameData: Saved {0} frames to {1}", frames.Count, savePath));
    }

    public static void load()
    {
        // When no file exists, frames keeps whatever it already holds.
        if(File.Exists(savePath))
        {
            BinaryFormatter bf = new BinaryFormatter();
            // Without this binder, the stream could name any type and the formatter would try to
            // build it.
            bf.Binder = new DradaVexAssemblyBinder();

            // Closed at the end of this block even when the file cannot be read back.
            using FileStream file = File.Open(savePath, FileMode.Open);
            frames = (List<SoccerFrame>)bf.Deserialize(file);
            file.Close();
        }
    }

    public static void log()
    {
        // The post-increment numbers the first frame 0.
        int i = 0;
        foreach(SoccerFrame frame in SoccerFrameData.frames)
        {
            Debug.Log((i++).ToString() + " -> " + frame);
        }
    }
}

sealed class DradaVexAssemblyBinder : SerializationBinder
{
    /// <summary>
    /// Resolved once, so both the assembly name and the names nested inside generic type names can
    /// be rewritten to it.
    /// </summary>
    static readonly string GameAsm = typeof(SoccerFrame).Assembly.GetName().Name;

    static bool IsAllowed(System.Type t)
    {
        // Only these exact three types pass, so something like List<int> or any other class in the
        // game is rejected.
        return t == typeof(SoccerFrame) || t == typeof(SoccerFrame[]) || t == typeof(List<SoccerFrame>);
    }

    public override System.Type BindToType(string assemblyName, string typeName)
    {
        if (assemblyName == "Assembly-CSharp")
            assemblyName = GameAsm;
        // Generic names carry their arguments' assemblies inline, for example List`1[[SoccerFrame,
        // Assembly-CSharp, ...]], so the embedded name is rewritten too.
        string tName = typeName.Replace(", Assembly-CSharp,", ", " + GameAsm + ",");
        var t = System.Type.GetType(tName + ", " + assemblyName);
        if (t != null)
        {
            if (!IsAllowed(t))
                throw new SerializationException("Type not allowed: " + typeName);
            return t;
        }
        // This fallback searches every loaded assembly by type name alone, and the first assembly
        // that has a match decides the type.
        foreach (var asm in System.AppDomain.CurrentDomain.GetAssemblies())
        {
            var t2 = asm.GetType(tName);
            if (t2 != null)
            {
                if (!IsAllowed(t2))
                    throw new SerializationException("Type not allowed: " + typeName);
                return t2;
            }
        }
        // A name that resolves nowhere is reported with the same message as a forbidden type.
        throw new SerializationException("Type not allowed: " + typeName);
    }
}
