/*
 * Builds a tree of expression terms. Each node owns one Term, built from the same arguments as the
 * matching Term constructor, and an ordered list of child nodes that changes through Add, Insert,
 * Swap, RemoveAt and Clear. A node may also carry a Drawing, which starts null and is attached
 * later through its setter.
 */
using System.Collections.Generic;

namespace Mathematics
{
  public class Tree
  {

    private List<Tree> _children;
    private Term _term;
    private Drawing _drawing;



    /// <summary>
    /// The setter replaces a child in place and leaves Count unchanged.
    /// </summary>
    public Tree this[int index]
    {
      get
      {
        return _children[index];
      }
      set
      {
        _children[index] = value;
      }
    }

    public Term Term
    {
      get
      {
        return _term;
      }
    }

    public Drawing Drawing
    {
      get
      {
        return _drawing;
      }
      set
      {
        _drawing = value;
      }
    }

    public int Count
    {
      get
      {
        return _children.Count;
      }
    }



    private Tree()
    {
      _children = new List<Tree>();
      _term = null;
      _drawing = null;
    }

    public Tree(TermType type, int position)
    {
      _children = new List<Tree>();
      _term = new Term(type, position);
      _drawing = null;
    }

    public Tree(double value, int position)
    {
      _children = new List<Tree>();
      _term = new Term(value, position);
      _drawing = null;
    }

    public Tree(TermType type, string name, int position)
    {
      _children = new List<Tree>();
      _term = new Term(type, name, position);
      _drawing = null;
    }



    public void Add(Tree tree)
    {
      _children.Add(tree);
    }

    public void Insert(int index, Tree tree)
    {
      _children.Insert(index, tree);
    }

    /// <summary>
    /// Exchanges the two children through a temporary. An index out of range throws from the list,
    /// and equal indexes leave the list unchanged.
    /// </summary>
    public void Swap(int index1, int index2)
    {
      Tree temp = _children[index1];
      _children[index1] = _children[index2];
      _children[index2] = temp;
    }

    public void RemoveAt(int index)
    {
      _children.RemoveAt(index);
    }

    public void Clear()
    {
      _children.Clear();
    }



    public override string ToString()
    {
      return _term.ToTermString();
    }
  }
}
