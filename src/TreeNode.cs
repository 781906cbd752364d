/*
 * Generic tree node holding a value, a settable parent and a list of children. AddChild creates
 * and appends a child but does not set that child's Parent. Traverse visits values depth first,
 * each node before its children.
 */
using System.Collections.Generic;
using System;

public class TreeNode<T> 
{
	private T m_data;
    private TreeNode<T> m_parent;	
	private List<TreeNode<T>> m_children;

    public TreeNode(T data)
    {
        m_data = data;

        m_parent = null;
        m_children = new List<TreeNode<T>>();
    }

    public TreeNode<T> Parent
    {
        get { return m_parent; }
        set { m_parent = value; }
    }

    public List<TreeNode<T>> Children
    {
        get { return m_children; }
    }

    public T Data
    {
        get { return m_data; }
        set { m_data = value; }
    }

    public TreeNode<T> AddChild(T data)
    {
        var child = new TreeNode<T>(data);
        m_children.Add(child);

        return child;
    }

    /// <summary>
    /// Counts from one: GetChild(1) returns the first child, while 0, a negative value or one past
    /// the last child returns null.
    /// </summary>
    public TreeNode<T> GetChild(int i)
    {
        foreach (TreeNode<T> n in m_children)
            if (--i == 0)
                return n;

        return null;
    }

    public void Traverse(TreeNode<T> node, Action<T> visitor)
    {
        visitor(node.m_data);
        foreach (var child in node.m_children)
            Traverse(child, visitor);
    }
}
