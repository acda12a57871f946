using UsefulBase;
using UsefulBase.FileBase;
using UsefulBase.FileBase.CSV;
using UsefulBase.FileBase.RTXT;

namespace Game
{
}
