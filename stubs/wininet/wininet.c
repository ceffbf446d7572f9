/* Stand-in for Windows' wininet.dll, built for the tests under Mono on Linux only: FParser's
   InternetStatus asks it whether the machine is online. It answers whether a network interface
   other than loopback is up. */
#include <ifaddrs.h>
#include <net/if.h>

int InternetGetConnectedState(int *description, int reserved)
{
	struct ifaddrs *list, *item;
	int up = 0;
	*description = 0;
	if (getifaddrs(&list) != 0)
		return 0;
	for (item = list; item; item = item->ifa_next)
		if ((item->ifa_flags & IFF_UP) && !(item->ifa_flags & IFF_LOOPBACK))
			up = 1;
	freeifaddrs(list);
	return up;
}
