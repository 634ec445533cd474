/*
 * Keeps a list of cameras, each tagged with its Unity instance ID, and raises Added or Removed
 * whenever an entry enters or leaves. Add ignores cameras already present, and the Remove
 * overloads find a camera by reference or by ID. Validate drops entries whose camera has been
 * destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BrisaFen.Rendering.Nature
{
	public class CameraCollection : IEnumerable<CameraCollection.Entry>
	{
		public struct Entry
		{
			/// <summary>
			/// The instance ID from GetInstanceID, used to look up and remove entries without
			/// holding the camera.
			/// </summary>
			public readonly int Id;
			public readonly Camera Camera;

			public Entry(Camera camera)
			{
				this.Id = camera.GetInstanceID();
				this.Camera = camera;
			}
		}

		public event Action<Entry> Added;
		public event Action<Entry> Removed;

		List<Entry> _cameras = new List<Entry>();

		public int Count
		{
			get { return this._cameras.Count; }
		}

		public Entry this[int index]
		{
			get { return this._cameras[index]; }
		}

		public Camera GetCameraById(int id)
		{
			int count = this._cameras.Count;
			for (int i = 0; i < count; i++)
				if (this._cameras[i].Id == id)
					return this._cameras[i].Camera;
			return null;
		}

		/// <summary>
		/// Walks backwards so RemoveAt does not shift entries that are still unchecked. The
		/// comparison uses Unity's null check, so destroyed cameras count as null.
		/// </summary>
		public void Validate()
		{
			for (int i = this._cameras.Count - 1; i > -1; i--)
				if (this._cameras[i].Camera == null)
				{
					var entry = this._cameras[i];
					this._cameras.RemoveAt(i);
					this.Removed?.Invoke(entry);
				}
		}

		public bool Add(Camera camera)
		{
			if (!this.Contains(camera))
			{
				var entry = new Entry(camera);
				this._cameras.Add(entry);
				this.Added?.Invoke(entry);

				return true;
			}
			return false;
		}

		/// <summary>
		/// Only the first matching entry is removed, and Removed fires once for it.
		/// </summary>
		public bool Remove(Camera camera)
		{
			int cameraCount = this._cameras.Count;
			for (int i = 0; i < cameraCount; i++)
				if (this._cameras[i].Camera == camera)
				{
					var entry = this._cameras[i];
					this._cameras.RemoveAt(i);
					this.Removed?.Invoke(entry);
					return true;
				}
			return false;
		}

		public bool Remove(int camera)
		{
			int cameraCount = this._cameras.Count;
			for (int i = 0; i < cameraCount; i++)
				if (this._cameras[i].Id == camera)
				{
					var entry = this._cameras[i];
					this._cameras.RemoveAt(i);
					this.Removed?.Invoke(entry);
					return true;
				}
			return false;
		}

		public bool Contains(Camera camera)
		{
			int cameraCount = this._cameras.Count;
			for (int i = 0; i < cameraCount; i++)
				if (this._cameras[i].Camera == camera)
					return true;
			return false;
		}

		public IEnumerator<Entry> GetEnumerator()
		{
			return this._cameras.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this._cameras.GetEnumerator();
		}
	}
}
