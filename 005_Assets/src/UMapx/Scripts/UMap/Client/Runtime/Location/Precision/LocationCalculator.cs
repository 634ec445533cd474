public enum LoadState { wait, working, complete, start, disposed }
