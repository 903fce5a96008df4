using de.welvavia.config_lib;

namespace de.welvavia.config_framework
{
    public delegate CHsBase dGetQCObject(int _id);
}
