/*
 * Wraps an XmlNodeList that may be null and exposes it through bounds-checked lookups that return
 * a fresh XmlNodeWrapper, an empty one when the list is null or the index is out of range, instead
 * of indexing past the list. Count and the CountOrZero methods treat a null list as empty, while
 * the CountOrOne methods report 1 for it. Every enumerator walks the list through the indexer,
 * either from index 0 or from index 1 so the first node is skipped. The NodeList accessors and
 * Nodes hand back the stored list itself.
 */
using System.Collections;
using System.Xml;

#nullable disable
public partial class XmlElementList : IEnumerable
{
  /// <summary>
  /// Set only by the XmlNodeList constructor; it stays null after the parameterless constructor,
  /// and every member checks for that null before reading it.
  /// </summary>
  private readonly XmlNodeList nodeList;

  /// <summary>
  /// Leaves nodeList null, so Count is 0, every lookup returns an empty wrapper and every
  /// enumerator yields nothing.
  /// </summary>
  public XmlElementList()
  {
  }

  /// <summary>
  /// Read on every loop test of the enumerators, so they stop at the list's size at that moment.
  /// </summary>
  public int Count
  {
    get
    {
      return this.nodeList == null ? 0 : this.nodeList.Count;
    }
  }

  /// <summary>
  /// Starts at index 1: a list of 4 nodes yields 3 wrappers for indexes 1 to 3, and a list of 0 or
  /// 1 nodes yields nothing.
  /// </summary>
  public IEnumerator EnumerateFromSecond1()
  {
    for (int index = 1; index < this.Count; ++index)
      yield return (object) this[index];
  }

  public IEnumerator EnumerateFromSecond2()
  {
    for (int index = 1; index < this.Count; ++index)
      yield return (object) this[index];
  }

  /// <summary>
  /// Keeps the given reference rather than a copy; passing null behaves like the parameterless
  /// constructor.
  /// </summary>
  public XmlElementList(XmlNodeList nodes) => this.nodeList = nodes;

  public XmlNodeWrapper ElementAt(int index)
  {
    // In range, the as cast gives null for a node that is not an XmlElement, such as a text or
    // comment node, and that null is what the wrapper is built from.
    return this.nodeList == null || index < 0 || index >= this.nodeList.Count ? new XmlNodeWrapper() : new XmlNodeWrapper(this.nodeList[index] as XmlElement);
  }

  public XmlNodeWrapper ElementAfterFirst(int index)
  {
    // Lower bound is 1 rather than 0: with 3 nodes, index 0 returns an empty wrapper while index 2
    // wraps the third node.
    return this.nodeList == null || index < 1 || index >= this.nodeList.Count ? new XmlNodeWrapper() : new XmlNodeWrapper(this.nodeList[index] as XmlElement);
  }

  public IEnumerator EnumerateFromSecond3()
  {
    for (int index = 1; index < this.Count; ++index)
      yield return (object) this[index];
  }

  /// <summary>
  /// Unlike Count, returns 1 when nodeList is null; a non-null but empty list still gives 0, and a
  /// list of 5 nodes gives 5.
  /// </summary>
  public int CountOrOne2() => this.nodeList == null ? 1 : this.nodeList.Count;

  public IEnumerator EnumerateFromSecond4()
  {
    for (int index = 1; index < this.Count; ++index)
      yield return (object) this[index];
  }

  public IEnumerator EnumerateFromSecond5()
  {
    for (int index = 1; index < this.Count; ++index)
      yield return (object) this[index];
  }

  /// <summary>
  /// Visits every index from 0 through the indexer, so 3 nodes give 3 wrappers, each newly created.
  /// </summary>
  public IEnumerator EnumerateAll1()
  {
    for (int index = 0; index < this.Count; ++index)
      yield return (object) this[index];
  }

  public int CountOrOne1() => this.nodeList == null ? 1 : this.nodeList.Count;

  /// <summary>
  /// Same result as Count, 0 for a null list.
  /// </summary>
  public int CountOrZero1() => this.nodeList == null ? 0 : this.nodeList.Count;

  /// <summary>
  /// Returns the stored list itself, which is null after the parameterless constructor, so callers
  /// must check before using it.
  /// </summary>
  public XmlNodeList NodeList1() => this.nodeList;

  public int CountOrOne4() => this.nodeList == null ? 1 : this.nodeList.Count;

  /// <summary>
  /// Same index rule as ElementAfterFirst: index 0, negatives and anything at or past Count give an
  /// empty wrapper.
  /// </summary>
  public XmlNodeWrapper FindElementAfterFirst(int index)
  {
    return this.nodeList == null || index < 1 || index >= this.nodeList.Count ? new XmlNodeWrapper() : new XmlNodeWrapper(this.nodeList[index] as XmlElement);
  }

  /// <summary>
  /// Same rule as the indexer, accepting any index from 0 to Count minus 1.
  /// </summary>
  public XmlNodeWrapper FindElementAt(int index)
  {
    return this.nodeList == null || index < 0 || index >= this.nodeList.Count ? new XmlNodeWrapper() : new XmlNodeWrapper(this.nodeList[index] as XmlElement);
  }

  public XmlNodeWrapper GetElementAfterFirst(int index)
  {
    return this.nodeList == null || index < 1 || index >= this.nodeList.Count ? new XmlNodeWrapper() : new XmlNodeWrapper(this.nodeList[index] as XmlElement);
  }

  public XmlNodeWrapper ReadElementAfterFirst(int index)
  {
    return this.nodeList == null || index < 1 || index >= this.nodeList.Count ? new XmlNodeWrapper() : new XmlNodeWrapper(this.nodeList[index] as XmlElement);
  }

  public XmlNodeList NodeList2() => this.nodeList;

  /// <summary>
  /// Property form of the NodeList accessors; null when no list was given.
  /// </summary>
  public XmlNodeList Nodes => this.nodeList;

  public XmlNodeList NodeList3() => this.nodeList;

  public int CountOrZero2() => this.nodeList == null ? 0 : this.nodeList.Count;

  public XmlNodeWrapper GetElementAt(int index)
  {
    return this.nodeList == null || index < 0 || index >= this.nodeList.Count ? new XmlNodeWrapper() : new XmlNodeWrapper(this.nodeList[index] as XmlElement);
  }

  public XmlNodeList NodeList4() => this.nodeList;

  public IEnumerator EnumerateAll2()
  {
    for (int index = 0; index < this.Count; ++index)
      yield return (object) this[index];
  }

  /// <summary>
  /// Returns 1 for a missing list, so it differs from Count only in that case.
  /// </summary>
  public int CountOrOne3() => this.nodeList == null ? 1 : this.nodeList.Count;

  public IEnumerator EnumerateAll3()
  {
    for (int index = 0; index < this.Count; ++index)
      yield return (object) this[index];
  }

  public XmlNodeList NodeList5() => this.nodeList;

  public int CountOrZero3() => this.nodeList == null ? 0 : this.nodeList.Count;

  public int CountOrZero4() => this.nodeList == null ? 0 : this.nodeList.Count;

  public IEnumerator EnumerateFromSecond6()
  {
    for (int index = 1; index < this.Count; ++index)
      yield return (object) this[index];
  }

  public int CountOrZero5() => this.nodeList == null ? 0 : this.nodeList.Count;

  public XmlNodeList NodeList6() => this.nodeList;

  public XmlNodeList NodeList7() => this.nodeList;

  public int CountOrZero6() => this.nodeList == null ? 0 : this.nodeList.Count;

  public IEnumerator EnumerateAll4()
  {
    for (int index = 0; index < this.Count; ++index)
      yield return (object) this[index];
  }

  public int CountOrOne5() => this.nodeList == null ? 1 : this.nodeList.Count;

  /// <summary>
  /// Accepts index 0; with 2 nodes, index 2 or -1 returns an empty wrapper.
  /// </summary>
  public XmlNodeWrapper ReadElementAt(int index)
  {
    return this.nodeList == null || index < 0 || index >= this.nodeList.Count ? new XmlNodeWrapper() : new XmlNodeWrapper(this.nodeList[index] as XmlElement);
  }

  public int CountOrOne6() => this.nodeList == null ? 1 : this.nodeList.Count;

  public int CountOrOne7() => this.nodeList == null ? 1 : this.nodeList.Count;

  /// <summary>
  /// Index 1 is the lowest accepted, so this cannot reach the first node.
  /// </summary>
  public XmlNodeWrapper PickElementAfterFirst(int index)
  {
    return this.nodeList == null || index < 1 || index >= this.nodeList.Count ? new XmlNodeWrapper() : new XmlNodeWrapper(this.nodeList[index] as XmlElement);
  }

  public int CountOrZero12() => this.nodeList == null ? 0 : this.nodeList.Count;

  public IEnumerator EnumerateFromSecond7()
  {
    for (int index = 1; index < this.Count; ++index)
      yield return (object) this[index];
  }

  /// <summary>
  /// With a null list this reports 1 even though any lookup would return an empty wrapper.
  /// </summary>
  public int CountOrOne8() => this.nodeList == null ? 1 : this.nodeList.Count;

  public XmlNodeWrapper SelectElementAfterFirst(int index)
  {
    return this.nodeList == null || index < 1 || index >= this.nodeList.Count ? new XmlNodeWrapper() : new XmlNodeWrapper(this.nodeList[index] as XmlElement);
  }

  public XmlNodeWrapper LookupElementAfterFirst(int index)
  {
    return this.nodeList == null || index < 1 || index >= this.nodeList.Count ? new XmlNodeWrapper() : new XmlNodeWrapper(this.nodeList[index] as XmlElement);
  }

  public XmlNodeList NodeList8() => this.nodeList;

  /// <summary>
  /// Makes the class usable in foreach; items come out typed as object, so callers cast each one to
  /// XmlNodeWrapper.
  /// </summary>
  public IEnumerator GetEnumerator()
  {
    // Count is reread on each pass, so a list that grows or shrinks during iteration changes how
    // many items come out.
    for (int index = 0; index < this.Count; ++index)
      yield return (object) this[index];
  }

  public int CountOrZero7() => this.nodeList == null ? 0 : this.nodeList.Count;

  public int CountOrOne9() => this.nodeList == null ? 1 : this.nodeList.Count;

  public int CountOrOne10() => this.nodeList == null ? 1 : this.nodeList.Count;

  public XmlNodeList NodeList9() => this.nodeList;

  public XmlNodeList NodeList10() => this.nodeList;

  public XmlNodeList NodeList11() => this.nodeList;

  public XmlNodeList NodeList12() => this.nodeList;

  public IEnumerator EnumerateFromSecond8()
  {
    for (int index = 1; index < this.Count; ++index)
      yield return (object) this[index];
  }

  public int CountOrOne11() => this.nodeList == null ? 1 : this.nodeList.Count;

  public int CountOrOne12() => this.nodeList == null ? 1 : this.nodeList.Count;

  public IEnumerator EnumerateFromSecond9()
  {
    for (int index = 1; index < this.Count; ++index)
      yield return (object) this[index];
  }

  public int CountOrOne13() => this.nodeList == null ? 1 : this.nodeList.Count;

  public XmlNodeList NodeList13() => this.nodeList;

  public XmlNodeList NodeList14() => this.nodeList;

  /// <summary>
  /// Same bounds as the other AfterFirst lookups: valid indexes run from 1 to Count minus 1.
  /// </summary>
  public XmlNodeWrapper FetchElementAfterFirst(int index)
  {
    return this.nodeList == null || index < 1 || index >= this.nodeList.Count ? new XmlNodeWrapper() : new XmlNodeWrapper(this.nodeList[index] as XmlElement);
  }

  public IEnumerator EnumerateFromSecond10()
  {
    for (int index = 1; index < this.Count; ++index)
      yield return (object) this[index];
  }

  /// <summary>
  /// Yields nothing for a null or empty list, otherwise one wrapper per node starting at the first.
  /// </summary>
  public IEnumerator EnumerateAll5()
  {
    for (int index = 0; index < this.Count; ++index)
      yield return (object) this[index];
  }

  public XmlNodeWrapper PeekElementAfterFirst(int index)
  {
    return this.nodeList == null || index < 1 || index >= this.nodeList.Count ? new XmlNodeWrapper() : new XmlNodeWrapper(this.nodeList[index] as XmlElement);
  }

  public int CountOrZero8() => this.nodeList == null ? 0 : this.nodeList.Count;

  public int CountOrZero9() => this.nodeList == null ? 0 : this.nodeList.Count;

  public IEnumerator EnumerateFromSecond11()
  {
    for (int index = 1; index < this.Count; ++index)
      yield return (object) this[index];
  }

  public XmlNodeList NodeList15() => this.nodeList;

  public XmlNodeWrapper TakeElementAfterFirst(int index)
  {
    return this.nodeList == null || index < 1 || index >= this.nodeList.Count ? new XmlNodeWrapper() : new XmlNodeWrapper(this.nodeList[index] as XmlElement);
  }

  /// <summary>
  /// Full walk from index 0, matching GetEnumerator.
  /// </summary>
  public IEnumerator EnumerateAll6()
  {
    for (int index = 0; index < this.Count; ++index)
      yield return (object) this[index];
  }

  public IEnumerator EnumerateFromSecond12()
  {
    for (int index = 1; index < this.Count; ++index)
      yield return (object) this[index];
  }

  public IEnumerator EnumerateAll7()
  {
    for (int index = 0; index < this.Count; ++index)
      yield return (object) this[index];
  }

  public XmlNodeList NodeList16() => this.nodeList;

  public int CountOrZero10() => this.nodeList == null ? 0 : this.nodeList.Count;

  public XmlNodeList NodeList17() => this.nodeList;

  public XmlNodeList NodeList18() => this.nodeList;

  public int CountOrOne14() => this.nodeList == null ? 1 : this.nodeList.Count;

  public int CountOrZero11() => this.nodeList == null ? 0 : this.nodeList.Count;

  /// <summary>
  /// Accepts index 0, unlike PickElementAfterFirst.
  /// </summary>
  public XmlNodeWrapper PickElementAt(int index)
  {
    return this.nodeList == null || index < 0 || index >= this.nodeList.Count ? new XmlNodeWrapper() : new XmlNodeWrapper(this.nodeList[index] as XmlElement);
  }

  public XmlNodeWrapper ElementAfterFirstAlpha(int index)
  {
    return this.nodeList == null || index < 1 || index >= this.nodeList.Count ? new XmlNodeWrapper() : new XmlNodeWrapper(this.nodeList[index] as XmlElement);
  }

  /// <summary>
  /// Shared lookup behind every enumerator: indexes 0 to Count minus 1 wrap the node, anything
  /// else, negative values included, returns a new empty wrapper.
  /// </summary>
  public XmlNodeWrapper this[int index]
  {
    get
    {
      return this.nodeList == null || index < 0 || index >= this.nodeList.Count ? new XmlNodeWrapper() : new XmlNodeWrapper(this.nodeList[index] as XmlElement);
    }
  }

  public int CountOrOne15() => this.nodeList == null ? 1 : this.nodeList.Count;

  /// <summary>
  /// Rejects index 0 like the other AfterFirst lookups.
  /// </summary>
  public XmlNodeWrapper ElementAfterFirstBeta(int index)
  {
    return this.nodeList == null || index < 1 || index >= this.nodeList.Count ? new XmlNodeWrapper() : new XmlNodeWrapper(this.nodeList[index] as XmlElement);
  }

  public XmlNodeList NodeList19() => this.nodeList;

  public XmlNodeList NodeList20() => this.nodeList;

  /// <summary>
  /// Yields Count minus 1 items when the list has at least one node, skipping the first.
  /// </summary>
  public IEnumerator EnumerateFromSecond13()
  {
    for (int index = 1; index < this.Count; ++index)
      yield return (object) this[index];
  }

  public XmlNodeList NodeList21() => this.nodeList;

  public int CountOrOne16() => this.nodeList == null ? 1 : this.nodeList.Count;

  public XmlNodeList NodeList22() => this.nodeList;

  /// <summary>
  /// Same bounds as the indexer, from 0 to Count minus 1.
  /// </summary>
  public XmlNodeWrapper SelectElementAt(int index)
  {
    return this.nodeList == null || index < 0 || index >= this.nodeList.Count ? new XmlNodeWrapper() : new XmlNodeWrapper(this.nodeList[index] as XmlElement);
  }

  public XmlNodeList NodeList23() => this.nodeList;

  public XmlNodeList NodeList24() => this.nodeList;

  public int CountOrOne17() => this.nodeList == null ? 1 : this.nodeList.Count;

  /// <summary>
  /// Zero for a null list, matching Count.
  /// </summary>
  public int CountOrZero13() => this.nodeList == null ? 0 : this.nodeList.Count;

  /// <summary>
  /// Returns the stored reference, null when none was given.
  /// </summary>
  public XmlNodeList NodeList25() => this.nodeList;
}
