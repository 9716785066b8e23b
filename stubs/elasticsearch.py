"""Plain stand-in for the Elasticsearch cluster that the health page checks at localhost:9200.

GET / answers as an Elasticsearch 7 server (the product check of the client), GET /_cluster/health
answers with the status given at start (default green). Every request is recorded.
Usage: elasticsearch.py <port> <record file> [green|yellow|red]
"""
import sys

from stubbase import StubHandler, serve

STATUS = sys.argv[3] if len(sys.argv) > 3 else 'green'
PRODUCT = [('X-elastic-product', 'Elasticsearch')]


class ElasticsearchHandler(StubHandler):
    def do_GET(self):
        self.record(method='GET', path=self.path)
        if self.path == '/':
            return self.answer(200, {'name': 'stub', 'cluster_name': 'stub', 'tagline': 'You Know, for Search',
                                     'version': {'number': '7.17.5', 'build_flavor': 'default'}}, headers=PRODUCT)
        if self.path.split('?')[0] == '/_cluster/health':
            return self.answer(200, {'cluster_name': 'stub', 'status': STATUS, 'number_of_nodes': 1,
                                     'number_of_data_nodes': 1, 'timed_out': False}, headers=PRODUCT)
        self.answer(404, {'error': 'no handler for ' + self.path, 'status': 404}, headers=PRODUCT)


if __name__ == '__main__':
    serve(ElasticsearchHandler, sys.argv[2], [int(sys.argv[1])])
