using System;
using System.Collections.Generic;

public partial class GpxData
{
	public partial class GpxMetadata
	{
		public void WriteMetadata2(XmlElementWrapper node)
		{
			bool flag = !string.IsNullOrEmpty(this.Name);
			if (flag)
			{
				node.AddTextChild("name", this.Name);
			}
			bool flag2 = !string.IsNullOrEmpty(this.Code);
			if (flag2)
			{
				node.AddTextChild("desc", this.Code);
			}
			bool flag3 = this.Author != null;
			if (flag3)
			{
				this.Author.WriteNameEmailLink(node.AddEmptyChild("author"));
			}
			bool flag4 = this.Copyright != null;
			if (flag4)
			{
				this.Copyright.WriteAuthorTags(node.AddEmptyChild("copyright"));
			}
			bool flag5 = this.Credentials != null && this.Credentials.Count > 0;
			if (flag5)
			{
				foreach (GpxData.GpxLink link in this.Credentials)
				{
					link.WriteHrefLink(node.AddEmptyChild("link"));
				}
			}
			bool hasValue = this.Time.HasValue;
			if (hasValue)
			{
				XmlElementWrapper target = node;
				string name = "time";
				DateTime value = this.Time.Value;
				// The "s" pattern gives yyyy-MM-ddTHH:mm:ss with no offset and no fractional
				// seconds. Converting to UTC first makes the appended Z correct, but sub-second
				// precision is lost.
				target.AddTextChild(name, value.ToUniversalTime().ToString("s") + "Z");
			}
			bool flag7 = !string.IsNullOrEmpty(this.Bounds);
			if (flag7)
			{
				node.AddTextChild("keywords", this.Bounds);
			}
			bool flag8 = this.Bounds2 != null;
			if (flag8)
			{
				this.Bounds2.WriteBoundsQuery(node.AddEmptyChild("bounds"));
			}
			bool flag9 = this.Extensions != null;
			if (flag9)
			{
				// The stored extensions element is appended as one subtree after all standard
				// children.
				node.AppendWrapperDeep(this.Extensions);
			}
		}

		/// <summary>
		/// Chains to the parameterless constructor so that Credentials exists before any link child
		/// is added. For repeated single-valued tags the last one read wins, while each link child
		/// adds another entry.
		/// </summary>
		public GpxMetadata(XmlElementWrapper node) : this()
		{
			foreach (XmlElementWrapper child in node)
			{
				bool flag = child.ElementName == "name";
				if (flag)
				{
					this.Name = child.ReadSelfValue();
				}
				else
				{
					bool flag2 = child.ElementName == "desc";
					if (flag2)
					{
						this.Code = child.ReadSelfValue();
					}
					else
					{
						bool flag3 = child.ElementName == "author";
						if (flag3)
						{
							this.Author = new GpxData.Author(child);
						}
						else
						{
							bool flag4 = child.ElementName == "copyright";
							if (flag4)
							{
								this.Copyright = new GpxData.GpxCopyright(child);
							}
							else
							{
								bool flag5 = child.ElementName == "link";
								if (flag5)
								{
									this.Credentials.Add(new GpxData.GpxLink(child));
								}
								else
								{
									bool flag6 = child.ElementName == "time";
									if (flag6)
									{
										// A value ending in Z parses to local time, and the writer
										// converts it back to UTC.
										this.Time = new DateTime?(DateTime.Parse(child.ReadSelfValue()));
									}
									else
									{
										bool flag7 = child.ElementName == "keywords";
										if (flag7)
										{
											this.Bounds = child.ReadSelfValue();
										}
										else
										{
											bool flag8 = child.ElementName == "bounds";
											if (flag8)
											{
												this.Bounds2 = new GpxData.BoundingBox(child);
											}
											else
											{
												bool flag9 = child.ElementName == "extensions";
												if (flag9)
												{
													this.Extensions = child;
												}
												else
												{
                                                    // Unrecognized elements are only logged and are not
                                                    // kept, so they are not written back out.
                                                    UnityEngine.Debug.Log(child.ElementName);
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		public GpxMetadata()
		{
			this.Credentials = new List<GpxData.GpxLink>();
		}
    }

	public partial class Author
	{
		public string Name;

		public GpxData.DomainIdentity Email;

		public GpxData.GpxLink Link;
    }
}
