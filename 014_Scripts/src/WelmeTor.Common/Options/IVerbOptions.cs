using System.Threading.Tasks;

namespace WelmeTor.Common.Options {
internal interface IVerbOptions {
	Task<int> Consume();
}
}
