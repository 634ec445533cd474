/*
 * Abstract base for one download job: subclasses implement Start and set the protected state that
 * State exposes read-only, with optional callbacks and a caller-defined Tag.
 */
using System;

#nullable disable
public abstract class DownloadTask
{
  public Action<DownloadTask> OnStarted;
  public Action<DownloadTask> OnFinished;
  public object Tag;
  protected DownloadTask.DownloadState state;
  protected WebResourceLoader context;

  public abstract void Start();

  public DownloadTask.DownloadState State => this.state;

  public enum DownloadState
  {
    downloading,
    success,
    error,
    disposed,
  }
}
