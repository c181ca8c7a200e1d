/* Stand-in for the app's native advert call (NativeListener's DllImport "__Internal"): there is no
   advert service here, so it prints that an advert was shown. */
#include <stdio.h>

void _showAdvert(void) {
    printf("advert shown\n");
    fflush(stdout);
}
