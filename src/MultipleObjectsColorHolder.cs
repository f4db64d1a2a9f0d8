using UnityEngine;

/// <summary>
/// Drives several colour holders as one: setting color or alpha sets it on every holder, reading
/// gives the first holder's value.
/// </summary>
public class MultipleObjectsColorHolder : IColorHolder
{
    IColorHolder[] holders;

    public MultipleObjectsColorHolder(params IColorHolder[] colorHolders)
    {
        holders = colorHolders;
    }

    public void Init()
    {
        for (int i = 0; i < holders.Length; i++)
        {
            holders[i].Init();
        }
    }

    public Color color
    {
        get { return holders[0].color; }
        set
        {
            for (int i = 0; i < holders.Length; i++)
            {
                holders[i].color = value;
            }
        }
    }

    public float alpha
    {
        get { return holders[0].alpha; }
        set
        {
            for (int i = 0; i < holders.Length; i++)
            {
                holders[i].alpha = value;
            }
        }
    }
}
