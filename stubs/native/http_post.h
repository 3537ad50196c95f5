/* A plain-socket HTTP POST shared by the native stand-ins: sends body to url and copies
 * the reply's body into out. 0 when the server answered 2xx, negative with a text in err when not. */
#include <netdb.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

static int http_post(const char *url, const char *body, char *out, int outsize, char *err, int errsize)
{
    char host[256], port[16] = "80", *request, *reply = NULL, *start;
    const char *rest, *path;
    struct addrinfo hints = {0}, *addr;
    size_t len = 0, cap = 0, hostlen;
    ssize_t n;
    int sock, status = 0, copied;

    if (strncmp(url, "http://", 7) != 0) { snprintf(err, errsize, "only http:// is served: %s", url); return -1; }
    rest = url + 7;
    path = strchr(rest, '/');
    if (!path) path = "/";
    hostlen = strcspn(rest, ":/");
    if (hostlen == 0 || hostlen >= sizeof host) { snprintf(err, errsize, "bad URL: %s", url); return -1; }
    memcpy(host, rest, hostlen);
    host[hostlen] = 0;
    if (rest[hostlen] == ':') snprintf(port, sizeof port, "%.*s", (int)strcspn(rest + hostlen + 1, "/"), rest + hostlen + 1);

    hints.ai_socktype = SOCK_STREAM;
    if (getaddrinfo(host, port, &hints, &addr) != 0) { snprintf(err, errsize, "unknown host: %s", host); return -2; }
    sock = socket(addr->ai_family, SOCK_STREAM, 0);
    if (sock < 0 || connect(sock, addr->ai_addr, addr->ai_addrlen) != 0) {
        freeaddrinfo(addr);
        if (sock >= 0) close(sock);
        snprintf(err, errsize, "cannot connect to %s:%s", host, port);
        return -3;
    }
    freeaddrinfo(addr);

    request = malloc(strlen(body) + strlen(path) + 512);
    sprintf(request, "POST %s HTTP/1.0\r\nHost: %s:%s\r\nContent-Type: application/json\r\n"
                     "Content-Length: %zu\r\nConnection: close\r\n\r\n%s", path, host, port, strlen(body), body);
    n = send(sock, request, strlen(request), 0);
    free(request);
    while (n >= 0) {
        if (len + 4096 + 1 > cap) reply = realloc(reply, cap = cap * 2 + 8192);
        n = recv(sock, reply + len, 4096, 0);
        if (n <= 0) break;
        len += (size_t)n;
    }
    close(sock);
    if (!reply) { snprintf(err, errsize, "no reply from %s", url); return -4; }
    reply[len] = 0;
    sscanf(reply, "HTTP/%*s %d", &status);
    start = strstr(reply, "\r\n\r\n");
    if (status < 200 || status > 299 || !start) {
        snprintf(err, errsize, "HTTP %d from %s", status, url);
        free(reply);
        return -5;
    }
    start += 4;
    copied = (int)(len - (size_t)(start - reply));
    if (copied > outsize - 1) copied = outsize - 1;
    memcpy(out, start, copied);
    out[copied] = 0;
    free(reply);
    return 0;
}
