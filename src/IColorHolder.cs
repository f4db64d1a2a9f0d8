using UnityEngine;

/// <summary>
/// One colour (and its alpha) that colour tweens can drive, whatever renders it.
/// </summary>
public interface IColorHolder
{
    void Init();
    Color color { get; set; }
    float alpha { get; set; }
}
