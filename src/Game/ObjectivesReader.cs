using UsefulBase;
using UsefulBase.FileBase;
using UsefulBase.FileBase.CSV;

namespace Game
{
}
