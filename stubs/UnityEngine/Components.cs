// Stand-in for the Unity engine: the built-in components the game uses (BoxCollider2D, Camera, AudioSource).
using System;

namespace UnityEngine;

public class BoxCollider2D : Behaviour
{
    public Vector2 size = Vector2.one;
    public Vector2 offset;
}

/// <summary>World units are screen pixels; the camera's position is the centre of the screen.</summary>
public class Camera : Behaviour
{
    /// <summary>The first enabled Camera on an active GameObject, in hierarchy order.</summary>
    public static Camera main
    {
        get
        {
            foreach (var root in GameObject.roots)
                foreach (var cam in root.GetComponentsInChildren<Camera>())
                    if (cam.enabled) return cam;
            return null;
        }
    }

    public Vector3 ViewportToWorldPoint(Vector3 position) =>
        transform.position + new Vector3((position.x - 0.5f) * Screen.width, (position.y - 0.5f) * Screen.height, position.z);

    public Vector3 WorldToScreenPoint(Vector3 position)
    {
        Vector3 p = position - transform.position;
        return new Vector3(p.x + Screen.width / 2f, p.y + Screen.height / 2f, p.z);
    }
}

/// <summary>Plays nothing: it only logs what it is given.</summary>
public class AudioSource : Behaviour
{
    public AudioClip clip;
    public bool loop;
    public float pitch = 1f;
    public float volume = 1f;

    public void Play() => Debug.Log($"[Audio] play {(loop ? "music" : "sound")} {clip?.name}");
    public void Stop() => Debug.Log($"[Audio] stop {clip?.name}");
    public void PlayOneShot(AudioClip clip, float volumeScale = 1f) =>
        Debug.Log(FormattableString.Invariant($"[Audio] sound {clip?.name} pitch {pitch}{(volumeScale != 1f ? $" volume {volumeScale}" : "")}"));
}
