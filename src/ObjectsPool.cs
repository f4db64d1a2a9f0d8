using System;
using System.Collections.Generic;

/// <summary>
/// Hands out the first object whose canBeUsed is true, or a new one from createNew when none is
/// free. OnCreation runs once on every new object.
/// </summary>
public class ObjectsPool<T> where T : IPoolObject
{
    protected List<T> objects;
    protected Func<T> createNew;

    public ObjectsPool(int startCount, Func<T> createNew)
    {
        this.createNew = createNew;
        objects = new List<T>(startCount);
        for (int i = 0; i < startCount; i++)
        {
            CreateObject();
        }
    }

    public T GetObjectFromPool()
    {
        for (int i = 0; i < objects.Count; i++)
        {
            if (objects[i].canBeUsed)
                return objects[i];
        }
        return CreateObject();
    }

    /// <summary>
    /// Objects that the action adds to the pool are left for the next call.
    /// </summary>
    public void ExecuteOnAll(Action<T> action)
    {
        for (int i = 0, count = objects.Count; i < count; i++)
        {
            action(objects[i]);
        }
    }

    protected T CreateObject()
    {
        T newObject = createNew();
        newObject.OnCreation();
        objects.Add(newObject);
        return newObject;
    }
}
